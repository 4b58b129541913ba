/*
 * Checks the success settle screen of main levels. It covers the gold paid and the avatar bar's
 * growth, the pointer ad payout, and the level avatar offered when the bar fills. It also covers
 * the friend offered on the second pass, the rating dialog after some levels and the check-in
 * popup at level four. Play is the shared driver, also used by SettleFailTests. Each test reads
 * PlayerPrefs, UI text and the log afterwards.
 */
using System.Diagnostics;
using UnityEngine;
using Xunit;

// The settle screen after a main level's success.
public class SettleSuccessTests
{
    /// <summary>Starts the current level from Main, picks the replies by key and waits for the settle screen.</summary>
    internal static void Play(params string[] keys)
    {
        Game.Do("tap Canvas/Main/startGame", "wait 6");
        foreach (string key in keys)
        {
            // Each key picks one reply and gets 4 seconds. Level 2 needs two keys because it asks
            // for two replies.
            Game.Do("key " + key, "wait 4");
        }
        // This final wait lets the settle screen come up after the last reply.
        Game.Do("wait 6");
    }

    [Fact]
    public void SuccessPaysTenGoldGrowsTheAvatarBarFillsTheTreasureAndOpensLevelTwoWithTheFriendsGuide()
    {
        Game.Start();
        Play("Alpha1");
        // A first pass sets the avatar bar to 18%, stored as 0.18 in settlePercent once back is
        // tapped.
        Assert.Contains("Success/touxiang/fillText: 18%", Game.Show("Canvas/Settle"));
        Game.Do("tap Canvas/Settle/Success/pointer/back", "wait 1.5");
        Assert.Equal(10, PlayerPrefs.GetInt("money"));
        Assert.Equal(1, PlayerPrefs.GetInt("treasureFillCount"));
        Assert.Equal(0.18f, PlayerPrefs.GetFloat("settlePercent"), 3);
        Assert.Contains("Canvas/Main/level: 第2关", Game.Show("Canvas/Main"));
        Assert.True(Game.Active("Canvas/Guide"));
        Assert.False(Game.Active("Canvas/Settle"));
    }

    [Fact]
    public void PointerAdPaysTheRateTimesTheReward()
    {
        Game.Start();
        // The shorter 8.8-second wait reads the pointer while its ad value is 50, five times the
        // 10 gold a plain pass pays.
        Game.Do("tap Canvas/Main/startGame", "wait 6", "key Alpha1", "wait 8.8");
        Assert.Contains("pointer/ad/count: 50", Game.Show("Canvas/Settle"));
        Game.Do("tap Canvas/Settle/Success/pointer/ad", "wait 0.5");
        Assert.Contains("pointer/reward/count: 50", Game.Show("Canvas/Settle"));
        // Money is 40 before the claim and 50 after it, so the total paid equals the 50 shown.
        Assert.Equal(40, PlayerPrefs.GetInt("money"));
        Assert.False(Game.Active("Canvas/Settle/Success/pointer/back"));
        Game.Do("tap Canvas/Settle/Success/pointer/claim", "wait 1.5");
        Assert.Equal(50, PlayerPrefs.GetInt("money"));
        Assert.Contains("Canvas/Main/level: 第2关", Game.Show("Canvas/Main"));
    }

    [Theory]
    [InlineData("claim")]
    [InlineData("back")]
    public void FullBarOffersTheLevelAvatarAdUnlocksItBothMoveOnByOne(string button)
    {
        Game.Start();
        // Seeding settlePercent at 0.9 sets up a bar that the next pass fills.
        PlayerPrefs.SetFloat("settlePercent", 0.9f);
        Game.Restart();
        // The avatar cell at page 3, index 1 is moved to a known spot, so the selection frame's
        // position after claiming can be compared with it.
        Commands.Find("Canvas/Touxiang/Scroll View/Viewport/Content/3/1").localPosition = new Vector3(200, 300, 0);
        Play("Alpha1");
        // A full bar shows the unlock panel in place of the pointer.
        Assert.True(Game.Active("Canvas/Settle/Success/unlock"));
        Assert.False(Game.Active("Canvas/Settle/Success/pointer"));
        Game.Do("tap Canvas/Settle/Success/unlock/" + button, "wait 0.5");
        // Only claim unlocks the avatar. Claim and back both clear the bar, set
        // settleTouxiangIndex to 2 and move on to level 2.
        if (button == "claim")
        {
            Assert.Equal(1, PlayerPrefs.GetInt("unlockTouxiang3_1"));
            Assert.Equal(new Vector3(200, 300, 0), Commands.Find("Canvas/Touxiang/Scroll View/Viewport/Content/buySelectedBg").position);
            Game.Do("tap Canvas/Settle/Success/unlockFinish/claim", "wait 1.5");
        }
        else
        {
            Assert.Equal(0, PlayerPrefs.GetInt("unlockTouxiang3_1"));
        }
        Assert.Equal(2, PlayerPrefs.GetInt("settleTouxiangIndex"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("settlePercent"));
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
    }

    [Fact]
    public void EverySecondPassOffersTheLevelFriendWhoseAdOpensTheirChat()
    {
        Game.Start();
        Play("Alpha1");
        // The first pass offers no friend. The second pass, level 2 with its two replies, does.
        Assert.False(Game.Active("Canvas/Settle/Success/friendCell"));
        Game.Do("tap Canvas/Settle/Success/pointer/back", "wait 1.5");
        Play("Alpha3", "Alpha1");
        Assert.Contains("Success/friendCell/name: 小黑", Game.Show("Canvas/Settle"));
        Game.Do("tap Canvas/Settle/Success/friendCell/btn/unlock", "wait 3");
        Assert.Contains("nameBg/name: 小黑", Game.Show(Game.Chat));
        // The friend's ad also stores an unlock flag keyed by the friend's name.
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_小黑"));
    }

    [Fact]
    public void LevelFriendOfferedPastTheLastLevelStillOpensTheirChat()
    {
        // Level 7 with levelPassCount 1 makes this the second pass, so the friend cell appears.
        // The test also checks that opening the friend's chat logs no exception.
        Game.Start("level", 7, "levelPassCount", 1);
        Play("Alpha3", "Alpha1");
        Game.Do("tap Canvas/Settle/Success/friendCell/btn/unlock", "wait 3");
        Assert.Contains("nameBg/name: 小黑", Game.Show(Game.Chat));
        Assert.DoesNotContain("Exception", Game.Log);
    }

    [Fact]
    public void RatingDialogOpensOnlyAfterLevelsTwoFiveAndTen()
    {
        // Levels 1 and 4 check that the dialog stays closed; levels 2 and 5 check that it opens.
        foreach (int level in new[] { 1, 2, 4, 5 })
        {
            Game.Start("level", level);
            Play(level == 2 ? new[] { "Alpha3", "Alpha1" } : new[] { "Alpha1" });
            Assert.Equal(level == 2 || level == 5, Game.Log.Contains("[Apprater]"));
        }
    }

    [Fact]
    public void CheckInIsAskedOnceLevelFourIsReached()
    {
        using Process server = Game.TimeServer(out string proxy);
        try
        {
            Game.Start("level", 3);
            // The proxy from Game.TimeServer is set after Game.Start and before the pass. The pass
            // is then expected to store a nonzero DayOfYear. The finally block kills the server
            // process even when an assertion fails.
            System.Environment.SetEnvironmentVariable("http_proxy", proxy);
            Play("Alpha1");
            Assert.NotEqual(0, PlayerPrefs.GetInt("DayOfYear"));
            // The popup stays closed while the settle screen is up and appears only after back is
            // tapped.
            Assert.False(Game.Active("Canvas/checkInPop"));
            Game.Do("tap Canvas/Settle/Success/pointer/back", "wait 2");
            Assert.True(Game.Active("Canvas/checkInPop"));
        }
        finally
        {
            server.Kill();
        }
    }
}
