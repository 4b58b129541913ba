/*
 * Checks power through PlayerPrefs power and Main's percent text. Power gains one a minute up to
 * 100, and offline minutes add to it too. Low power opens the pop, whose free, ad and go-play
 * buttons refill power and start a level. Tests set powerGuide and FreePower to choose between the
 * first-time guide, the daily free charge and the ad.
 */
using System;
using UnityEngine;
using Xunit;

// Power on Main, its rise with time, the power pop, the free and the ad charge, "go play".
public class PowerTests
{
    const string Pop = "Canvas/powerPop/content/";

    [Fact]
    public void PowerShownOnMainRisesOneAMinuteUpTo100()
    {
        Game.Start("power", 98);
        Assert.Contains("Canvas/Main/power/count: 98%", Game.Show("Canvas/Main"));
        // 61 seconds gain one point, from 98 to 99. The 120 seconds after would give two, but the
        // cap stops at 100.
        Game.Do("wait 61");
        Assert.Contains("Canvas/Main/power/count: 99%", Game.Show("Canvas/Main"));
        Game.Do("wait 120");
        Assert.Contains("Canvas/Main/power/count: 100%", Game.Show("Canvas/Main"));
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
    }

    [Fact]
    public void MinutesAwayBetweenPauseAndResumeAddPowerUpTo100()
    {
        Game.Start("power", 80);
        Game.Do("pause");
        // 30 minutes away on 80 would give 110, so resume caps power at 100.
        PlayerPrefs.SetString("offlineTime", DateTime.Now.AddMinutes(-30).ToBinary().ToString());
        Game.Do("resume", "wait 1");
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
    }

    [Fact]
    public void LowPowerOpensThePopWithCountdownElseATip()
    {
        // At 10 power, refilling 90 points at one a minute takes 90 minutes, so after 2 seconds
        // the countdown reads 01:29:58.
        Game.Start("power", 10, "powerGuide", 1);
        Game.Do("tap Canvas/Main/power/bg", "wait 2");
        string pop = Game.Show("Canvas/powerPop");
        Assert.Contains("title: 电量不足", pop);
        Assert.Contains("timeBg/time/time: 01:29:58", pop);

        // At 50 power the pop stays shut and a tip is shown instead.
        Game.Start("power", 50);
        Game.Do("tap Canvas/Main/power/bg");
        Assert.Contains("你还有电，一会儿再充", Game.Show("Canvas/TipPop"));
        Assert.False(Game.Active("Canvas/powerPop"));
    }

    [Fact]
    public void FirstTimeGuideThenOneFreeFullChargeADay()
    {
        // Without powerGuide set, the first tap shows the guide, and tapping it refills power to
        // 100.
        Game.Start("power", 5);
        Game.Do("tap Canvas/Main/power/bg");
        Assert.True(Game.Active("Canvas/Guide"));
        Game.Do("tap Canvas/Guide", "wait 2");
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        Assert.Contains("Canvas/Main/power/count: 100%", Game.Show("Canvas/Main"));

        // Restart keeps PlayerPrefs, and FreePower is not 1 here, so guideBtn stays hidden.
        // Setting it to 1 shows the free button, and using it refills power and clears the flag.
        PlayerPrefs.SetInt("power", 5);
        Game.Restart();
        Game.Do("tap Canvas/Main/power/bg");
        Assert.False(Game.Active(Pop + "guideBtn"));

        PlayerPrefs.SetInt("FreePower", 1);
        Game.Restart();
        Game.Do("tap Canvas/Main/power/bg");
        Assert.False(Game.Active("Canvas/Guide"));
        Game.Do("tap " + Pop + "guideBtn");
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        Assert.Equal(0, PlayerPrefs.GetInt("FreePower"));
    }

    [Fact]
    public void StartGameWithLowPowerOpensThePopThenAdChargeAndGoPlay()
    {
        // With no free charge left, startGame at 5 power opens the pop and logs no gt_start_play.
        // The ad then refills power, and GameBtn closes the pop and starts level one, spending 14
        // to leave 86.
        Game.Start("power", 5, "powerGuide", 1, "FreePower", 0);
        Game.Do("wait 1", "tap Canvas/Main/startGame");
        Assert.True(Game.Active("Canvas/powerPop"));
        Assert.DoesNotContain("gt_start_play", Game.Log);

        Game.Do("tap " + Pop + "AdBtn", "wait 2");
        Assert.Contains("title: 电量充足", Game.Show("Canvas/powerPop"));
        Game.Do("tap " + Pop + "GameBtn", "wait 1.5");
        Assert.False(Game.Active("Canvas/powerPop"));
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        Assert.Contains("targetText: 约她周末去看电影", Game.Show(Game.Chat));
    }

    [Fact]
    public void GoPlayStartsTheValentineLevelWhenItsMapIsOpen()
    {
        // Same flow from the valentine pop: GameBtn must close that pop and start the valentine
        // level, as shown by the logged levelType.
        Game.Start("power", 5, "powerGuide", 1, "FreePower", 0);
        Game.Do("wait 1", "tap Canvas/Main/valentine", "tap Canvas/valentinePop/start");
        Assert.True(Game.Active("Canvas/powerPop"));
        Game.Do("tap " + Pop + "AdBtn", "wait 2", "tap " + Pop + "GameBtn", "wait 1.5");
        Assert.Contains("\"levelType\":\"valentineLevel\"", Game.Log);
        Assert.False(Game.Active("Canvas/valentinePop"));
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
    }
}
