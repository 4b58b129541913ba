/*
 * Starts the game with 1500 gold and checks the main screen after one second: the level, gold and
 * power text, and the treasure and map objects. It also checks the log for the SDK init, the
 * reward video cache, the splash ad and the music.
 */
using Xunit;

// MainManager starts every manager; the main screen, the ad SDK and the music come up.
public class StartTests
{
    [Fact]
    public void MainScreenShowsLevelGoldPowerAndTheSdkStarts()
    {
        Game.Start("money", 1500);
        Game.Do("wait 1");

        string main = Game.Show("Canvas/Main");
        Assert.Contains("Canvas/Main/level: 第1关", main);
        // 1500 gold is shown as 1.5K.
        Assert.Contains("Canvas/Main/gold/count: 1.5K", main);
        Assert.Contains("Canvas/Main/power/count: 100%", main);
        Assert.True(Game.Active("Canvas/Main/Treasure/progress/5/fill"));
        Assert.True(Game.Active("Canvas/Main/map/6"));
        Assert.Contains("[LightGameSDK] init success", Game.Log);
        Assert.Contains("OnRewardVideoAdCached", Game.Log);
        Assert.Contains("[Ad] splash shown", Game.Log);
        Assert.Contains("[Audio] play bgm", Game.Log);
    }
}
