/*
 * Checks, through Game.Start and Game.Do command strings, that a level already passed can be
 * replayed from its point on the main map. It also checks that an interstitial ad at the end of
 * such a run appears only when every condition holds at once. Each test seeds PlayerPrefs through
 * Game.Start, then reads results from the UI text dump, the log and PlayerPrefs.
 */
using UnityEngine;
using Xunit;

// Replaying a passed level from its point on the main map.
public class ReplayTests
{
    [Fact]
    public void PassedLevelReplaysFromTheMapAndItsEndReturnsToMain()
    {
        Game.Start("level", 3);
        // With level 3 current, point 3 is not passed yet, so the map refuses the tap.
        Assert.Contains("not interactable", Game.Do("tap Canvas/Main/map/3"));
        Game.Do("tap Canvas/Main/map/1", "wait 6");
        Assert.Contains("nameBg/name: 小美", Game.Show(Game.Chat));
        // Alpha1 picks the first reply. The replay then returns to Main with money still 0 and
        // power at 100.
        Game.Do("key Alpha1", "wait 10");
        Assert.True(Game.Active("Canvas/Main"));
        Assert.False(Game.Active("Canvas/Settle"));
        Assert.False(Game.Active(Game.Chat));
        Assert.Contains("Canvas/Main/level: 第3关", Game.Show("Canvas/Main"));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
    }

    /// <summary>
    /// Only the first row meets every condition: runs 2, wait 50 and a loaded ad. Each other row
    /// breaks exactly one of them. When the ad shows, runCount resets to 0; otherwise it grows by
    /// one, so runs 1 ends at 2.
    /// </summary>
    [Theory]
    [InlineData(2, 50, true, true)]
    [InlineData(1, 50, true, false)]
    [InlineData(2, 0, true, false)]
    [InlineData(2, 50, false, false)]
    public void InterstitialOnlyAfterThreeRunsSixtySecondsAndWithALoadedAd(int runs, int wait, bool loaded, bool shown)
    {
        Game.Start("level", 2, "runCount", runs);
        Game.Do("wait " + wait);
        TTADManager.Instance.couldShowFull = loaded;
        Game.Do("tap Canvas/Main/map/1", "wait 6", "key Alpha1", "wait 10");
        Assert.Equal(shown, Game.Log.Contains("结算插屏"));
        Assert.Equal(shown ? 0 : runs + 1, PlayerPrefs.GetInt("runCount"));
        Assert.True(Game.Active("Canvas/Main"));
    }
}
