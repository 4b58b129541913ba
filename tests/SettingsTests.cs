/*
 * Checks the settings page by tapping UI paths. The music toggle pauses and resumes background
 * music, and turning haptics off stops new vibration. The page opens from the chat, settle and
 * guess screens, and its two link buttons each log one URL open. Results are read from the log
 * tail, active flags and a count of log entries.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The settings page: music, haptics, its links, opened from every screen that has its button.
public class SettingsTests
{
    /// <summary>
    /// Shared path prefix for every control on the settings page.
    /// </summary>
    const string Content = "Canvas/Setting/content/";

    [Fact]
    public void MusicOffPausesTheBgmAndHapticsOffStopsVibration()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/setting", "tap " + Content + "music/Button");
        Assert.True(Game.Active(Content + "music/close"));
        Assert.EndsWith("[Audio] pause bgm", Game.Log.Trim());
        Game.Do("tap " + Content + "music/Button");
        Assert.EndsWith("[Audio] play bgm", Game.Log.Trim());

        Game.Do("tap " + Content + "haptic/Button");
        // Splitting the log on the haptic tag gives the number of haptic entries plus one. The
        // same count after more taps shows that no new vibration was logged.
        int haptics = Game.Log.Split("[Haptic]").Length;
        Game.Do("tap " + Content + "back", "tap Canvas/Main/friends");
        Assert.False(Game.Active("Canvas/Setting"));
        Assert.Equal(haptics, Game.Log.Split("[Haptic]").Length);
    }

    [Fact]
    public void OpensFromChatSettleAndGuess()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/startGame", "wait 1.5", "tap " + Game.Chat + "/nameBg/setting");
        Assert.True(Game.Active("Canvas/Setting"));
        // Alpha2 picks a failing reply, so the settle screen opens on its Fail panel before its
        // settings button is tapped.
        Game.Do("tap " + Content + "back", "wait 4", "key Alpha2", "wait 10", "tap Canvas/Settle/setting");
        Assert.True(Game.Active("Canvas/Settle/Fail"));
        Assert.True(Game.Active("Canvas/Setting"));

        // A second Game.Start at level 2 with inMini2 set to 1 makes startGame open the guess
        // chat. That chat's cloned prefab holds its own settings button.
        Game.Start("level", 2, "inMini2", 1);
        Game.Do("tap Canvas/Main/startGame", "wait 1.5", "tap Canvas/Chat/GuessGo(Clone)/nameBg/setting");
        Assert.True(Game.Active("Canvas/Setting"));
    }

    [Fact]
    public void PrivacyAndTermsOpenTheirPages()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/setting", "tap " + Content + "yinsi", "tap " + Content + "tiaokuan");
        // Only lines starting with the OpenURL tag are kept, in log order. The first comes from
        // the first tapped button and the second from the other.
        string[] urls = Game.Log.Split('\n').Where(l => l.StartsWith("[Application] OpenURL")).ToArray();
        Assert.Equal(2, urls.Length);
        Assert.StartsWith("[Application] OpenURL https://ohayoo.cn/game_sdk/fe/clauseNew?game=", urls[0]);
        Assert.StartsWith("[Application] OpenURL https://ohayoo.cn/game_sdk/fe/dealNew?game=", urls[1]);
    }
}
