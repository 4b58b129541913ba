/*
 * Plays the first level to a failing reply through SettleSuccessTests.Play and checks the fail
 * settle screen. It covers the gold cost, what the back button does, and how the ad-paid claim
 * changes gold and power before back2 restarts the level.
 */
using UnityEngine;
using Xunit;

// The settle screen after a main level's fail.
public class SettleFailTests
{
    [Fact]
    public void FailTakesTwentyGoldAndBackReplaysTheLevel()
    {
        // Starting with 50 gold, the fail costs 20, leaving 30.
        Game.Start("money", 50);
        SettleSuccessTests.Play("Alpha2");
        string settle = Game.Show("Canvas/Settle/Fail");
        Assert.Contains("Fail/reward/count: 20", settle);
        Assert.Contains("Fail/reward2/count: 14%", settle);
        Assert.Equal(30, PlayerPrefs.GetInt("money"));

        // Back closes the settle screen and restarts the same level's chat. After the waits, its
        // target text and first reply show again.
        Game.Do("tap Canvas/Settle/Fail/back", "wait 3");
        Assert.False(Game.Active("Canvas/Settle"));
        Assert.Contains("target/targetText: 约她周末去看电影", Game.Show(Game.Chat));
        Game.Do("wait 3");
        Assert.Contains("Select1/content: 有空呀", Game.Show(Game.Chat));
    }

    [Theory]
    [InlineData(50, "-", "0", 50)]
    [InlineData(0, "+", "100", 100)]
    public void DirectPassAdGivesPowerBackAndGoldWhenShortThenBack2Replays(int money, string sign, string count, int moneyAfter)
    {
        Game.Start("money", money);
        SettleSuccessTests.Play("Alpha2");
        // Starting the level cost 14 power, leaving 86 of 100, which matches the 14% shown on the
        // fail screen.
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        // Gold is taken only when at least 20 is held: 50 becomes 30, while 0 stays 0.
        Assert.Equal(money >= 20 ? money - 20 : money, PlayerPrefs.GetInt("money"));
        // After the claim, power is back at 100. With 50 gold the screen shows minus 0 and gold
        // ends at 50. With 0 gold it shows plus 100 and gold ends at 100.
        Game.Do("tap Canvas/Settle/Fail/claim", "wait 0.5");
        string settle = Game.Show("Canvas/Settle/Fail");
        Assert.Contains("Fail/reward/-: " + sign, settle);
        Assert.Contains("Fail/reward/count: " + count, settle);
        Assert.Contains("Fail/reward2/-: +", settle);
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        // The plain back button is hidden once the claim is taken, so back2 is the way on.
        Assert.False(Game.Active("Canvas/Settle/Fail/back"));

        Game.Do("tap Canvas/Settle/Fail/back2", "wait 3");
        Assert.Equal(moneyAfter, PlayerPrefs.GetInt("money"));
        Assert.Contains("target/targetText: 约她周末去看电影", Game.Show(Game.Chat));
    }
}
