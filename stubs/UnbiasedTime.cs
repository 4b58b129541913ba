// Stand-in for Unbiased Time: the cheat-proof clock answers the device clock.
using System;

public class UnbiasedTime
{
    public static UnbiasedTime Instance { get; } = new UnbiasedTime();

    public DateTime Now() { return DateTime.Now; }
}
