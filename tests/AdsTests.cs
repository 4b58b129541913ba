/*
 * Plays the game through scripted taps, waits and key presses, then checks saved PlayerPrefs
 * values and the text log for ad, audio and analytics entries. Each test first seeds preferences
 * with key-value pairs passed to Game.Start, then drives input with Game.Do.
 */
using UnityEngine;
using Xunit;

// Rewarded and full-screen ads, splash, native banner, cross-promotion, analytics, key N.
public class AdsTests
{
    /// <summary>
    /// The power pop-up button that requests a rewarded ad for charging.
    /// </summary>
    const string AdBtn = "tap Canvas/powerPop/content/AdBtn";

    [Fact]
    public void RewardComesOnlyWhenTheAdCloses()
    {
        Game.Start("power", 5, "powerGuide", 1, "FreePower", 0);
        Game.Do("wait 1", "tap Canvas/Main/power/bg", AdBtn, "wait 0.04");
        // 0.04 s after the tap the ad is still open, so power is still 5 and the music is paused;
        // only after 0.2 s more does the close arrive and power reach 100.
        Assert.Equal(5, PlayerPrefs.GetInt("power"));
        Assert.Contains("[Audio] pause bgm", Game.Log);
        Game.Do("wait 0.2");
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        string log = Game.Log;
        Assert.Contains("\"ad_position\": \"充电\"", log);
        // The end-of-show analytics event must be logged after the close, not when the ad starts.
        Assert.True(log.IndexOf("[Ad] reward video closed") < log.IndexOf("[Analytics] gt_ad_show_end"));
        Assert.Contains("\"ad_result\": \"success\"", log);
        // Searching only the log after the close entry proves the music resumes after the ad, not
        // before it.
        Assert.Contains("[Audio] play bgm", log.Substring(log.IndexOf("[Ad] reward video closed")));
    }

    [Fact]
    public void AdTappedWhileTheNextOneLoadsIsRefusedAndTheMusicPlaysOn()
    {
        Game.Start("power", 5, "powerGuide", 1, "FreePower", 0, "treasureFillCount", 5);
        // The treasure tap comes 0.13 s after the first ad, while the next one is still loading.
        Game.Do("wait 1", "tap Canvas/Main/power/bg", AdBtn, "wait 0.13", "tap Canvas/Main/Treasure/reward/open");
        Assert.Contains("广告未准备好", Game.Show("Canvas/TipPop"));
        Game.Do("wait 1");
        Assert.True(AudioManager.Instance.bgm.isPlaying);
        // The count stays at 5, so the refused ad grants nothing.
        Assert.Equal(5, PlayerPrefs.GetInt("treasureFillCount"));
    }

    [Fact]
    public void InterstitialAfterThreeRunsAndAMinute()
    {
        // One run: choose map level 1, wait, press Alpha1, wait.
        string[] replay = { "tap Canvas/Main/map/1", "wait 5", "key Alpha1", "wait 10" };
        Game.Start("level", 2, "runCount", 1);
        // This first wait covers the minute the interstitial needs.
        Game.Do("wait 60");
        Game.Do(replay);
        Assert.DoesNotContain("full-screen video shown", Game.Log);
        // Starting from 1, this run only brings the count to 2.
        Assert.Equal(2, PlayerPrefs.GetInt("runCount"));

        Game.Do(replay);
        Assert.Contains("\"ad_type\": \"插屏\",\"ad_position\": \"结算插屏\"", Game.Log);
        Assert.Contains("[Ad] full-screen video closed", Game.Log);
        Assert.Contains("\"ad_result\": \"成功\"", Game.Log);
        // The third run shows the interstitial and resets the count to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("runCount"));
        Assert.True(Game.Active("Canvas/Main"));

        PlayerPrefs.SetInt("runCount", 2);
        Game.Do(replay);
        // Less than a minute has passed since the last interstitial, so the count goes to 3 with
        // no reset.
        Assert.Equal(3, PlayerPrefs.GetInt("runCount"));
    }

    [Fact]
    public void SplashAndNativeBannerAtStartCrossWindowOpensAndCloses()
    {
        Game.Start();
        Assert.Contains("[Ad] splash loaded 887442520", Game.Log);
        Assert.Contains("[Ad] splash shown", Game.Log);
        Assert.Contains("[Ad] native ad loaded 945875920", Game.Log);
        Assert.Contains("OnNativeAdLoad", Game.Log);
        TTADManager.Instance.ShowCross(100, 200);
        TTADManager.Instance.CloseCross();
        // The close entry must follow the show entry directly, on the next line.
        Assert.Contains("[LightGameSDK] float window shown at (100, 200)\n[LightGameSDK] float window closed", Game.Log);
    }

    [Fact]
    public void FriendsAndGuessSendTheirEvents()
    {
        Game.Start("unlock_冰冰", 1);
        Game.Do("tap Canvas/Main/friends", "tap Canvas/Friends/Scroll View/Viewport/listBg/friendCell(Clone)#5/btn/chat",
            "wait 5", "key Alpha1", "wait 10");
        Assert.Contains("gt_start_play {\"levelIndex\":1,\"levelType\":\"friendsLevel\",\"targetName\":\"冰冰\"}", Game.Log);
        Assert.Contains("gt_end_friends {\"levelIndex\":1,\"targetName\":\"冰冰\",\"levelResult\":\"success\"}", Game.Log);

        // Game.Start seeds a new state, so the guess level is checked apart from the friends
        // level.
        Game.Start("level", 2, "inMini2", 1);
        Game.Do("tap Canvas/Main/startGame", "wait 1.5", "tap Canvas/Chat/GuessGo(Clone)/Select/btn1/Button");
        Assert.Contains("gt_end_play {\"levelIndex\":2,\"levelType\":\"guess\",\"result\":\"success\"}", Game.Log);
        Assert.Contains("gt_end_guess {\"levelIndex\":1,\"levelResult\":\"success\"}", Game.Log);
    }

    [Fact]
    public void KeyNMakesAdsFree()
    {
        Game.Start("power", 5, "powerGuide", 1, "FreePower", 0);
        Game.Do("key N", "tap Canvas/Main/power/bg", AdBtn);
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        // After key N, power reaches 100 without waiting for an ad to close, and noAd is stored as
        // 2.
        Assert.Equal(2, PlayerPrefs.GetInt("noAd"));
    }
}
