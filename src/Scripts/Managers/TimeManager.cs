/*
 * Saves the current UnbiasedTime as a DateTime binary string in PlayerPrefs when the app quits or
 * pauses, then returns the seconds elapsed since that saved moment. It also formats second counts
 * as zero-padded clock strings.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class TimeManager : MonoBehaviour
{
    private static TimeManager instance;
    public static TimeManager Instance { get { return instance; } }

    private void Awake()
    {
        instance = this;
    }

    private void OnApplicationQuit()
    {
        PlayerPrefs.SetString("offlineTime", UnbiasedTime.Instance.Now().ToBinary().ToString());
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            PlayerPrefs.SetString("offlineTime", UnbiasedTime.Instance.Now().ToBinary().ToString());
            // PlayerPrefs.Save writes the value to disk right away instead of waiting for a normal
            // quit.
            PlayerPrefs.Save();
        }
    }

    public int GetOfflineSeconds()
    {
        DateTime nowTime = UnbiasedTime.Instance.Now();
        // With no stored time, the default is the current time, so the result is 0.
        DateTime oldTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("offlineTime", nowTime.ToBinary().ToString())));
        TimeSpan ts = nowTime.Subtract(oldTime);
        // The cast drops fractional seconds.
        return (int)ts.TotalSeconds;
    }

    public String FormatTime(int totalSeconds, int type)
    {
        int hour = totalSeconds / 3600;
        String hourString = hour < 10 ? "0" + hour : hour.ToString();
        int minute = (totalSeconds - hour * 3600) / 60;
        String minuteString = minute < 10 ? "0" + minute : minute.ToString();
        int seconds = (totalSeconds - hour * 3600 - minute * 60);
        String secondsString = seconds < 10 ? "0" + seconds : seconds.ToString();
        // For 3725 seconds, type 1 gives "05", type 2 gives "02:05" (hours dropped), and any other
        // type gives "01:02:05".
        if (type == 1)
        {
            return string.Format("{0}", secondsString);
        }
        else if (type == 2)
        {
            return string.Format("{0}:{1}", minuteString, secondsString);
        }
        return string.Format("{0}:{1}:{2}", hourString, minuteString, secondsString);
    }
}
