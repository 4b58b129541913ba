/*
 * Covers the Valentine popup opened from the main screen. It checks the level label and path
 * lines, and that a level is played with the first limited avatar sprite at a cost of 14 power. It
 * also checks the power refund on leaving by back, the S key extending the path, replaying a
 * passed point, and unlocking the limited avatar by passing level 12. Line reads a path line's
 * point count, and PassLevel plays the current Valentine level back to the main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Valentine map, its path, its levels played with the limited avatar, the avatar for level 12.
public class ValentineTests
{
    /// <summary>
    /// The named LineRenderer's point count grows as more of the path is drawn.
    /// </summary>
    static int Line(string name)
    {
        return Commands.Find("Canvas/valentinePop/map/" + name).GetComponent<LineRenderer>().positionCount;
    }

    static void PassLevel()
    {
        Game.Do("tap Canvas/Main/valentine", "tap Canvas/valentinePop/start", "wait 5.5", "key Alpha1", "wait 10",
            "tap Canvas/Settle/Success/pointer/back", "wait 2");
    }

    [Fact]
    public void MapShowsLevelAndPathThenALevelIsPlayedWithTheLimitedAvatar()
    {
        Game.Start("valentineLevel", 2);
        Game.Do("tap Canvas/Main/valentine");
        Assert.Contains("[Analytics] EnterValent", Game.Log);
        Assert.Contains("Canvas/valentinePop/level: 第2关", Game.Show("Canvas/valentinePop"));
        // At level 2 both lines hold points, and line2 holds more than line1.
        Assert.True(Line("line1") > 0 && Line("line2") > Line("line1"));

        Game.Do("tap Canvas/valentinePop/start", "wait 5.5", "key Alpha1", "wait 1");
        // The cloned right-hand chat cell's avatar is compared by reference with the first limited
        // sprite.
        Image avatar = Commands.Find(Game.Chat + "/Scroll View/Viewport/Content/ChatContent/cellRight(Clone)/touxiangMask/touxiang").GetComponent<Image>();
        Assert.Same(TouxiangManager.Instance.limitedSprites[0], avatar.sprite);
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        Game.Do("wait 9", "tap Canvas/Settle/Success/pointer/back");
        Assert.Equal(3, PlayerPrefs.GetInt("valentineLevel"));
    }

    [Fact]
    public void LeavingALevelByBackGivesThePowerBack()
    {
        Game.Start();
        // Power drops to 86 when the level starts. Backing out of the chat brings the shown power
        // back to 100%.
        Game.Do("tap Canvas/Main/valentine", "tap Canvas/valentinePop/start", "wait 1");
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        Game.Do("tap " + Game.Chat + "/nameBg/back", "wait 2");
        Assert.Contains("Canvas/Main/power/count: 100%", Game.Show("Canvas/Main"));
    }

    [Fact]
    public void KeySDrawsTheNextStep()
    {
        Game.Start();
        // Each S press adds points to line1, so the count after two presses is compared with the
        // count after a third.
        Game.Do("tap Canvas/Main/valentine", "key S", "key S");
        int step2 = Line("line1");
        Game.Do("key S");
        Assert.True(step2 > 0 && Line("line1") > step2);
    }

    [Fact]
    public void APassedLevelIsReplayedFromItsMapPoint()
    {
        Game.Start("valentineLevel", 3);
        Game.Do("tap Canvas/Main/valentine");
        // Point 3 is the current, unpassed level, so the tap is refused. Point 1 restarts a passed
        // level, logged with levelType restartLevelValentine, and passing it leaves valentineLevel
        // at 3.
        Assert.StartsWith("can't tap", Game.Do("tap Canvas/valentinePop/map/3"));
        Game.Do("tap Canvas/valentinePop/map/1", "wait 1.5");
        Assert.False(Game.Active("Canvas/valentinePop"));
        Assert.Contains("\"levelType\":\"restartLevelValentine\"", Game.Log);
        Assert.Contains("nameBg/name: 老公", Game.Show(Game.Chat));
        Game.Do("wait 4", "key Alpha1", "wait 10");
        Assert.True(Game.Active("Canvas/Main"));
        Assert.Equal(3, PlayerPrefs.GetInt("valentineLevel"));
    }

    /// <summary>
    /// With the avatar locked, passing level 12 unlocks it and moves touxiangPage to 4. If it was
    /// already unlocked, the page stays 1. Either way valentineLevel becomes 13 and the unlock flag
    /// is 1.
    /// </summary>
    [Theory]
    [InlineData(0, 4)]
    [InlineData(1, 1)]
    public void PassingLevel12UnlocksTheLimitedAvatarOnce(int unlocked, int selectedPage)
    {
        Game.Start("valentineLevel", 12, "unlockTouxiang4_1", unlocked, "touxiangPage", 1, "touxiangIndex", 1);
        PassLevel();
        Assert.Equal(13, PlayerPrefs.GetInt("valentineLevel"));
        Assert.Equal(1, PlayerPrefs.GetInt("unlockTouxiang4_1"));
        Assert.Equal(selectedPage, PlayerPrefs.GetInt("touxiangPage"));
    }
}
