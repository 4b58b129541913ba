/*
 * Checks gold through PlayerPrefs money and the count texts. Key M adds 100 and spawns a floating
 * +100 that rises and is gone 2.5 seconds later, counts are shortened to K and M units, and friend
 * unlocks take the exact price.
 */
using UnityEngine;
using Xunit;

// Gold shown in units on the screens, coins flying with "+N", key M.
public class GoldTests
{
    [Fact]
    public void KeyMGivesHundredGoldWithARisingPlus100()
    {
        Game.Start("money", 20);
        Game.Do("key M", "wait 0.1");
        Assert.Equal(120, PlayerPrefs.GetInt("money"));
        Assert.Contains("Canvas/Main/gold/count: 120", Game.Show("Canvas/Main"));
        Assert.Contains("Game/goldUp(Clone)/count: +100", Game.Show("Game"));
        // Records the starting height so the next check can prove the +100 moved up. By 2.5
        // seconds after the key, the clone must be destroyed, which Commands.Find reports as null.
        float y = Commands.Find("Game/goldUp(Clone)").localPosition.y;

        Game.Do("wait 1");
        Assert.True(Commands.Find("Game/goldUp(Clone)").localPosition.y > y);
        Game.Do("wait 1.5");
        Assert.Null(Commands.Find("Game/goldUp(Clone)"));
    }

    [Fact]
    public void GoldIsShownInUnits()
    {
        // Each case starts fresh: 999 shows as is, 1500 as 1.5K and 2000000 as 2.0M, on both Main
        // and Friends.
        foreach (var (money, shown) in new[] { (999, "999"), (1500, "1.5K"), (2000000, "2.0M") })
        {
            Game.Start("money", money);
            Assert.Contains("Canvas/Main/gold/count: " + shown, Game.Show("Canvas/Main"));
            Game.Do("tap Canvas/Main/friends");
            Assert.Contains("Canvas/Friends/gold/count: " + shown, Game.Show("Canvas/Friends"));
        }
    }

    [Fact]
    public void PurchaseTakesExactlyTheGoldAndIsRefusedWhenShort()
    {
        // Exactly 100 gold buys 小白 and leaves 0. 冰冰's unlock is then refused and changes nothing.
        Game.Start("money", 100);
        Game.Do("tap Canvas/Main/friends", "tap Canvas/Friends/Scroll View/Viewport/listBg/friendCell(Clone)#4/btn/unlock");
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_小白"));

        Game.Do("tap Canvas/Friends/Scroll View/Viewport/listBg/friendCell(Clone)#5/btn/unlock");
        Assert.Contains("金币不足", Game.Show("Canvas/TipPop"));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        Assert.Equal(0, PlayerPrefs.GetInt("unlock_冰冰"));
    }
}
