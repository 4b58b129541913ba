/*
 * Allows an interstitial ad only after at least 3 saved runs, 60 or more seconds since StartCd,
 * and with TTADManager's loaded flag set. Before the first StartCd, cdStartTime is 0.
 */
using UnityEngine;

/// <summary>
/// 插屏广告间隔 FullAdTime：3局以上、60秒以上且插屏已加载时才展示
/// </summary>
public class FullAdTime : MonoBehaviour
{
    private static FullAdTime instance;
    public static FullAdTime Instance { get { return instance; } }

    private float cdStartTime;

    private void Awake()
    {
        instance = this;
    }

    public bool CouldShow()
    {
        return PlayerPrefs.GetInt("runCount", 0) >= 3 && Time.time - cdStartTime >= 60 && TTADManager.Instance.couldShowFull;
    }

    public void StartCd()
    {
        cdStartTime = Time.time;
    }
}
