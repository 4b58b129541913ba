/*
 * Runs the daily check-in against a local time server. Each test instance starts the stub server
 * in its constructor and keeps the proxy address, and Dispose kills the server. Restart points
 * http_proxy at a closed port, so StartWithServer sets the proxy after Game.Start and then waits
 * past one retry so the pop can appear.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;

// The daily check-in, with the network time from stubs/timeserver.py.
public class CheckInTests : IDisposable
{
    const string Day = "Canvas/checkInPop/content/day";
    readonly Process server;
    readonly string proxy;

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own server on a free port.
    /// </summary>
    public CheckInTests()
    {
        server = Game.TimeServer(out proxy);
    }

    public void Dispose()
    {
        // Waiting after Kill ensures the process has ended before the next test starts its own
        // server.
        server.Kill();
        server.WaitForExit();
    }

    void StartWithServer(params object[] prefs)
    {
        Game.Start(prefs);
        // This must follow Game.Start, whose Restart overwrites http_proxy with the closed port.
        // The 5.5-second wait covers one 5-second retry.
        Environment.SetEnvironmentVariable("http_proxy", proxy);
        Game.Do("wait 5.5");
    }

    [Fact]
    public void NewDayAtLevel4OpensThePopAndDay1PaysGold()
    {
        StartWithServer("level", 4);
        Assert.True(Game.Active("Canvas/checkInPop"));
        Assert.True(Game.Active(Day + "1/today"));
        Assert.Equal(DateTime.Now.DayOfYear, PlayerPrefs.GetInt("DayOfYear"));
        Assert.Equal(1, PlayerPrefs.GetInt("FreePower"));
        Game.Do("tap " + Day + "1/today");
        Assert.Equal(100, PlayerPrefs.GetInt("money"));
        Assert.Equal(1, PlayerPrefs.GetInt("CheckInDay"));
        Assert.False(Game.Active("Canvas/checkInPop"));
    }

    [Fact]
    public void Day2GivesZhizhiAndOpensFriendsDay7AnAvatar()
    {
        // CheckInDay holds the days already claimed, so 1 makes day 2 today and 6 makes day 7
        // today.
        StartWithServer("level", 4, "CheckInDay", 1);
        Game.Do("tap " + Day + "2/today");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_芝芝"));
        Assert.True(Game.Active("Canvas/Friends"));

        StartWithServer("level", 4, "CheckInDay", 6);
        Game.Do("tap " + Day + "7/today", "wait 3");
        int page = PlayerPrefs.GetInt("touxiangPage");
        // The page of the day-7 avatar is not fixed. The test accepts any page from 1 to 3 and
        // checks the unlock flag for that page and the selected index.
        Assert.InRange(page, 1, 3);
        Assert.Equal(1, PlayerPrefs.GetInt("unlockTouxiang" + page + "_" + PlayerPrefs.GetInt("touxiangIndex")));
        Assert.Equal(7, PlayerPrefs.GetInt("CheckInDay"));
    }

    [Fact]
    public void NoSecondClaimTheSameDayUntilKeyR()
    {
        StartWithServer("level", 4);
        Game.Do("tap " + Day + "1/today");
        // Restart keeps PlayerPrefs, so day 1 stays claimed and the same-day pop offers no day 2.
        Game.Restart();
        Environment.SetEnvironmentVariable("http_proxy", proxy);
        Game.Do("wait 5.5");
        Assert.True(Game.Active("Canvas/checkInPop"));
        Assert.False(Game.Active(Day + "2/today"));

        // After key R, opening the check-in from Main's button offers day 2 as today again.
        Game.Do("tap Canvas/checkInPop/close", "wait 1", "key R", "tap Canvas/Main/checkIn");
        Assert.True(Game.Active(Day + "2/today"));
    }

    [Fact]
    public void WithoutNetworkTimeItRetriesEvery5Seconds()
    {
        Game.Start("level", 4);
        // Eleven seconds against the closed port open no pop. Once the proxy points at the server,
        // the next retry within 5 seconds opens it.
        Game.Do("wait 11");
        Assert.False(Game.Active("Canvas/checkInPop"));
        Environment.SetEnvironmentVariable("http_proxy", proxy);
        Game.Do("wait 5");
        Assert.True(Game.Active("Canvas/checkInPop"));
    }
}
