/*
 * Checks that quitting or pausing stores the current time under offlineTime as a DateTime binary
 * string, and that a restart adds power for the minutes away. Also checks the three layouts of
 * FormatTime.
 */
using System;
using UnityEngine;
using Xunit;

// The time of leaving kept on quit and pause; FormatTime for the power countdown.
public class OfflineTimeTests
{
    static DateTime Left()
    {
        // offlineTime holds the long from DateTime.ToBinary as text, so it is parsed back before
        // being converted.
        return DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("offlineTime")));
    }

    [Fact]
    public void QuitAndPauseKeepTheTimeAndARestartAddsTheMinutesAway()
    {
        Game.Start("power", 50);
        Game.Do("quit");
        Assert.InRange((DateTime.Now - Left()).TotalSeconds, 0, 5);

        Game.Start("power", 50);
        Game.Do("pause");
        Assert.InRange((DateTime.Now - Left()).TotalSeconds, 0, 5);
        // Moving the stored time back 20 minutes makes the restart add 20 power, taking 50 to 70.
        PlayerPrefs.SetString("offlineTime", Left().AddMinutes(-20).ToBinary().ToString());
        Game.Restart();
        Assert.Equal(70, PlayerPrefs.GetInt("power"));
        Assert.Contains("Canvas/Main/power/count: 70%", Game.Show("Canvas/Main"));
    }

    [Theory]
    [InlineData(1, "05")]
    [InlineData(2, "02:05")]
    [InlineData(3, "01:02:05")]
    public void FormatTimeShowsSecondsMinutesOrHours(int type, string shown)
    {
        Game.Start();
        // 3725 seconds is 1 hour, 2 minutes and 5 seconds. Type 1 shows seconds as 05, type 2
        // minutes and seconds as 02:05, and type 3 all three.
        Assert.Equal(shown, TimeManager.Instance.FormatTime(3725, type));
    }
}
