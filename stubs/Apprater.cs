// Stand-in for Apprater: asking the player to rate the game prints that the store's rating dialog opens.
using System;

public static class AppraterScript
{
    public static void ShowRaterPopup() { Console.WriteLine("[Apprater] the store's rating dialog opens"); }
}
