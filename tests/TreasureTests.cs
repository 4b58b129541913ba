/*
 * Tests the chest on the main screen, whose five progress steps follow treasureFillCount. A full
 * chest opens by ad, resets and sends an unlocked avatar flying toward the avatar button. A
 * partial chest only shakes, and each success fills one more step, up to five. Fill and
 * UnlockedAvatars read the step images and the avatar manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The treasure chest on Main: one step a success, shakes while closed, opens by ad when full.
public class TreasureTests
{
    const string Chest = "Canvas/Main/Treasure";

    /// <summary>
    /// A step's fill is 1 when full and 0 when empty.
    /// </summary>
    static float Fill(int step)
    {
        return Commands.Find(Chest + "/progress/" + step + "/fill").GetComponent<Image>().fillAmount;
    }

    static int UnlockedAvatars()
    {
        return TouxiangManager.Instance.GetUnlockTouxiangCount();
    }

    [Fact]
    public void FullChestOpensByAdUnlocksAnAvatarThatFliesToTheAvatarButton()
    {
        Game.Start("treasureFillCount", 5);
        // The avatar button is moved to (300, -800), so the flying avatar can be checked
        // mid-flight to lie between the origin and that point.
        Commands.Find("Canvas/Main/touxiang").localPosition = new Vector3(300, -800, 0);
        Assert.False(Game.Active(Chest + "/reward/close"));

        Game.Do("tap " + Chest + "/reward/open", "wait 1.5");
        Assert.Equal(0, PlayerPrefs.GetInt("treasureFillCount"));
        Assert.Equal(1, UnlockedAvatars());
        Vector3 fly = Commands.Find("Canvas/Main/flyTouxiang(Clone)").position;
        Assert.True(fly.x > 0 && fly.x < 300 && fly.y < 0 && fly.y > -800);

        Game.Do("wait 1.5");
        Assert.Null(Commands.Find("Canvas/Main/flyTouxiang(Clone)"));
        // After the flight, the cleared count empties the first step and the chest shows closed
        // again.
        Assert.Equal(0f, Fill(1));
        Assert.True(Game.Active(Chest + "/reward/close"));
        Assert.False(Game.Active(Chest + "/reward/open"));
    }

    [Fact]
    public void ClosedChestShakesAndCannotOpenBeforeFive()
    {
        Game.Start("treasureFillCount", 4);
        Assert.Equal(1f, Fill(4));
        Assert.Equal(0f, Fill(5));
        // With only four steps filled, open stays inactive, so the tap finds no active button.
        Assert.Contains("no active button", Game.Do("tap " + Chest + "/reward/open"));

        // Tapping the closed chest rotates it briefly; a second later its angles are back at zero.
        Game.Do("tap " + Chest + "/reward/close", "wait 0.1");
        Assert.NotEqual(Vector3.zero, Commands.Find(Chest + "/reward/close").localEulerAngles);
        Game.Do("wait 1");
        Assert.Equal(Vector3.zero, Commands.Find(Chest + "/reward/close").localEulerAngles);
        Assert.Equal(0, UnlockedAvatars());
    }

    [Theory]
    [InlineData(3, 4)]
    [InlineData(4, 5)]
    [InlineData(5, 5)]
    public void SuccessFillsOneStepUpToFive(int before, int after)
    {
        Game.Start("treasureFillCount", before);
        Game.Do("tap Canvas/Main/startGame", "wait 5", "key Alpha1", "wait 10", "tap Canvas/Settle/Success/pointer/back");
        // Over 90 waits of 0.034 seconds, about three seconds, the step that was already full
        // stays at 1 while the next one fills.
        for (int frame = 0; frame < 90; frame++)
        {
            Game.Do("wait 0.034");
            Assert.Equal(1f, Fill(before));
        }
        // Steps up to after are full and the rest are empty: 3 becomes 4, 4 becomes 5, and 5 stays
        // 5. Open is active only at 5.
        for (int step = 1; step <= 5; step++)
        {
            Assert.Equal(step <= after ? 1f : 0f, Fill(step));
        }
        Assert.Equal(after == 5, Game.Active(Chest + "/reward/open"));
        Assert.DoesNotContain("[Error]", Game.Log);
    }
}
