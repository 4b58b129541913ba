/*
 * Wraps the LightGame ad SDK in a scene singleton. It loads, shows and reloads one rewarded video
 * and one full-screen video at a time, requests a splash ad and a native banner, and sends
 * analytics events as hand-built JSON strings. Awake stores the instance and, on Android, starts
 * loading; Start initializes the SDK, whose init callback loads again and wires up the splash,
 * banner, anti-addiction and privacy callbacks. Game code subscribes to the public events and
 * calls AutoShowReward or AutoShowFull. The SDK interaction callbacks then end in ExRewardFinish,
 * ExFullFinish or ExFullError, which fire the game handlers, clear them, drop the used ad and
 * request the next one. The cached-ad fields and loading flags at the bottom are shared by the
 * load and show methods.
 */
using System.Collections;
using System.Collections.Generic;
using ByteDance.Union;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Other scripts and the nested SDK callback classes reach this component only through Instance,
/// which Awake sets, so it must be awake in the scene before any of them run.
/// </summary>
public class TTADManager : MonoBehaviour
{
    /// <summary>
    /// Rewarded-video slot ID, sent in the load request and parsed with int.Parse by every
    /// analytics method, so it must stay a plain integer string or those methods throw.
    /// </summary>
    private string codeID = "945875579";

    /// <summary>
    /// Full-screen video slot ID, used the same way as codeID when type 2 is passed to the
    /// analytics methods.
    /// </summary>
    private string fullCodeId = "945875581";

    /// <summary>
    /// Code ID for the native banner request made in LoadNativeBannerAd.
    /// </summary>
    private string bannerId = "945875920";

    /// <summary>
    /// Code ID for the splash slot, read through instance in LoadStrategySplashAd.
    /// </summary>
    private string splashId = "887442520";

    /// <summary>
    /// Static lookup from scene labels to integer scene codes 1 through 15, shared by every
    /// instance of this class.
    /// </summary>
    private static Dictionary<string, int> ritSceneDic = new Dictionary<string, int>()
    {
        { "抽奖", 1 },
        { "复活", 2 },
        { "多倍奖励", 3 },
        { "体力获取", 4 },
        { "获得物品", 5 },
        { "解锁关卡", 6 },
        { "加速", 7 },
        { "升级物品", 8 },
        { "跳过", 9 },
        { "保留进度", 10 },
        { "每日任务", 11 },
        { "分享", 12 },
        { "修改昵称", 13 },
        { "获取道具", 14 },
        { "刷新选择", 15 }
    };

    /// <summary>
    /// A value of 1 matches the type argument that the analytics methods treat as rewarded video.
    /// </summary>
    public static class ReqType { public const int Treasure = 1; }

    /// <summary>
    /// Assigned in Awake with no duplicate check, so the most recently awakened TTADManager is the
    /// one every caller gets.
    /// </summary>
    private static TTADManager instance;
    public static TTADManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// True once a rewarded ad has loaded; set false on a load error and when ShowRewardAd starts
    /// playback.
    /// </summary>
    [HideInInspector] public bool couldShow;
    /// <summary>
    /// Set true by onRewardVerify or Android_onVideoComplete; ExRewardFinish reads it to choose
    /// between the reward path and the no-reward path.
    /// </summary>
    [HideInInspector] public bool AdComplete = false;
    /// <summary>
    /// Counts automatic retries after rewarded load errors. Errors arriving at counts 0, 1 and 2
    /// each retry and raise it to 1, 2 and 3; the next error at 3 resets it to 0 and stops
    /// retrying. A successful load also resets it.
    /// </summary>
    [HideInInspector] public int loadedNumber = 0;
    /// <summary>
    /// Retry counter for full-screen loads, following the same 0 to 3 cycle as loadedNumber.
    /// </summary>
    [HideInInspector] public int fullLoadedNumber = 0;

    /// <summary>
    /// True after a full-screen ad loads; cleared on a load error and in ExFullFinish, ExFullSkip
    /// and ExFullError.
    /// </summary>
    [HideInInspector] public bool couldShowFull;

    /// <summary>
    /// True from ShowRewardAd until ExRewardFinish or CheatRewardFinish. While it is set,
    /// OnApplicationPause does not start a reload, so returning from the ad's own activity leaves
    /// the ad in place.
    /// </summary>
    private bool inAd = false;
    private bool inFullAd = false;

    public delegate void RewardFinishDe();

    public delegate void RewardNoFinishDe();

    public delegate void CheckButtonDe();

    public delegate void RewardErrorDe();

    public delegate void RewardShowDe();

    public delegate void FullShowDe();
    public delegate void FullSkipDe();
    public delegate void FullErrorDe();
    public delegate void FullFinishDe();

    /// <summary>
    /// Every rewarded result path sets these handlers to null after invoking them, so callers must
    /// subscribe again before each show.
    /// </summary>
    public event RewardFinishDe RewardFinish;
    public event RewardNoFinishDe RewardNoFinish;
    public event CheckButtonDe CheckButton;
    public event RewardErrorDe RewardError;
    public event RewardShowDe RewardShow;

    /// <summary>
    /// FullShow, FullSkip and FullError are plain delegate fields rather than events, so outside
    /// code can assign or invoke them directly; FullFinish is an event.
    /// </summary>
    public FullShowDe FullShow;
    public FullSkipDe FullSkip;
    public FullErrorDe FullError;
    public event FullFinishDe FullFinish;

    private LightGameSDK lightGameSDK;
    private LGAdManager lGAdManager;

    /// <summary>
    /// Runs before Start, which lets scripts read Instance during their own Start.
    /// </summary>
    void Awake()
    {
        instance = this;
        lightGameSDK = new LightGameSDK();
        lGAdManager = lightGameSDK.GetADManager();
        // On Android, loading starts before the SDK init in Start has run. SdkInitCallback repeats
        // these calls later, and the guards in the load methods drop the second request while one
        // is still pending or an ad is already held.
        if (Application.platform == RuntimePlatform.Android)
        {
            LoadRewardAd();
            LoadFullScreenVideoAd();
            InitInfo();
        }
    }

    /// <summary>
    /// Builds the SDK configuration with debug off and login disabled, asks for runtime
    /// permissions, and leaves ad loading to SdkInitCallback once init succeeds.
    /// </summary>
    void Start()
    {
        string appID = "YOUR_LIGHTGAME_APP_ID";
        string appName = "你会聊天吗";
        string channel = "jrtt";

        LightGameSDK.Init(new LightGameConfig.Builder()
            .AppID(appID)
            .AppName(appName)
            .Channel(channel)
            .Debug(false)
            .AppCompanyName("Example Games Inc.")
            .AppPrivacyTime(new PrivacyTime(2020, 10, 29), new PrivacyTime(2020, 10, 29))
            .LoginMode(LightGameConfig.LoginMode.NO_USE_LOGIN)
            .AppCompanyRegisterAddress(
                "1 Sample Road, Sample City").Build());

        LightGameSDK.RequestPermissionIfNecessary();
        // SdkInitCallback.OnInitSuccess performs the post-init loads and callback registration.
        lightGameSDK.AddSdkInitCallback(new SdkInitCallback());
        ApmAgent.Init();
    }

    /// <summary>
    /// Only a resume (isPause false) schedules reloads, and only for ad types not currently on
    /// screen.
    /// </summary>
    private void OnApplicationPause(bool isPause)
    {
        if(!isPause)
        {
            if (!inAd)
            {
                // Stopping by name first cancels a pending DelayLoadReward, so several resumes
                // within 0.1 seconds lead to a single load.
                StopCoroutine("DelayLoadReward");
                StartCoroutine("DelayLoadReward");
            }
            if (!inFullAd)
            {
                StopCoroutine("DelayLoadFull");
                StartCoroutine("DelayLoadFull");
            }
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the delay still ends if the game is paused
    /// through timeScale.
    /// </summary>
    IEnumerator DelayLoadReward()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        LoadRewardAd();
    }

    IEnumerator DelayLoadFull()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        LoadFullScreenVideoAd();
    }

    /// <summary>
    /// Drops the RewardFinish, RewardNoFinish and CheckButton subscribers; RewardError and
    /// RewardShow are left as they are.
    /// </summary>
    public void CheckRewardEvent()
    {
        if (RewardFinish != null)
        {
            RewardFinish = null;
        }
        if (RewardNoFinish != null)
        {
            RewardNoFinish = null;
        }
        if (CheckButton != null)
        {
            CheckButton = null;
        }
    }

    /// <summary>
    /// Drops all four full-screen handlers, so nothing fires for an ad that is later closed,
    /// skipped or fails.
    /// </summary>
    public void CheckFullEvent()
    {
        if (FullFinish != null)
        {
            FullFinish = null;
        }
        if (FullShow != null)
        {
            FullShow = null;
        }
        if (FullSkip != null)
        {
            FullSkip = null;
        }
        if (FullError != null)
        {
            FullError = null;
        }
    }

    /// <summary>
    /// Hides the music before the show request. AdComplete is cleared after the request, so
    /// ExRewardFinish pays out only if onRewardVerify or Android_onVideoComplete sets it
    /// afterwards.
    /// </summary>
    public void AutoShowReward()
    {
        AudioManager.Instance.HideBgm();
        ShowRewardAd();
        AdComplete = false;
    }

    /// <summary>
    /// The bool from ShowFullScreenVideoAd is discarded here, so callers cannot tell whether an ad
    /// actually started.
    /// </summary>
    public void AutoShowFull()
    {
        AudioManager.Instance.HideBgm();
        ShowFullScreenVideoAd();
    }

    /// <summary>
    /// Single exit point for a rewarded showing, called from onRewardedAdClosed and onVideoError.
    /// AdComplete picks the branch. Both branches drop the used ad and request a new one.
    /// Afterwards the three result handlers are cleared, inAd is reset and the music is restored,
    /// whichever branch ran.
    /// </summary>
    public void ExRewardFinish()
    {
        if (AdComplete)
        {
            // The reward branch starts the FullAdTime cooldown and writes 0 to the runCount
            // preference before the game's RewardFinish handler runs.
            FullAdTime.Instance.StartCd();
            PlayerPrefs.SetInt("runCount", 0);
            if (RewardFinish != null)
            {
                RewardFinish();
            }
            // DisposeAds must come before LoadRewardAd, because LoadRewardAd returns early while
            // _mediationRewardVideoAd is still set.
            DisposeAds();
            LoadRewardAd();
            if (CheckButton != null)
            {
                // CheckButton runs after the reload request has been made.
                CheckButton();
            }
        }
        else
        {
            if (RewardNoFinish != null)
            {
                RewardNoFinish();
            }
            DisposeAds();
            LoadRewardAd();
        }
        // Clearing after invocation makes each handler fire at most once per showing.
        RewardFinish = null;
        RewardNoFinish = null;
        CheckButton = null;
        inAd = false;
        AudioManager.Instance.UpdateBgm();
    }

    /// <summary>
    /// Runs the reward handlers without any ad: no cooldown, no runCount reset, no dispose and no
    /// reload. RewardFinish is invoked without a null check, so a handler must be subscribed first
    /// or a NullReferenceException is thrown.
    /// </summary>
    public void CheatRewardFinish()
    {
        RewardFinish();
        RewardFinish = null;
        RewardNoFinish = null;
        CheckButton = null;
        inAd = false;
        AudioManager.Instance.UpdateBgm();
    }

    /// <summary>
    /// Reached from onFullVideoAdClosed. The FullFinish handler runs first, then the used ad is
    /// dropped and the next one is requested.
    /// </summary>
    public void ExFullFinish()
    {
        if (FullFinish != null)
        {
            FullFinish();
        }
        // Dispose precedes the load for the same reason as in ExRewardFinish:
        // LoadFullScreenVideoAd does nothing while an ad is held.
        DisposeFullAds();
        couldShowFull = false;
        LoadFullScreenVideoAd();
        FullFinish = null;
        inFullAd = false;
        AudioManager.Instance.UpdateBgm();
    }

    /// <summary>
    /// Clears only FullSkip; the other full-screen handlers stay subscribed.
    /// </summary>
    public void ExFullSkip()
    {
        if (FullSkip != null)
        {
            FullSkip();
        }
        DisposeFullAds();
        couldShowFull = false;
        LoadFullScreenVideoAd();
        FullSkip = null;
        inFullAd = false;

    }

    /// <summary>
    /// Reached from onFullVideoError; follows the same dispose-then-reload order as ExFullFinish.
    /// </summary>
    public void ExFullError()
    {
        if (FullError != null)
        {
            FullError();
        }
        DisposeFullAds();
        couldShowFull = false;
        LoadFullScreenVideoAd();
        FullError = null;
        inFullAd = false;
        AudioManager.Instance.UpdateBgm();
    }

    /// <summary>
    /// One-shot: RewardError fires once and is then cleared. onVideoError calls this before
    /// ExRewardFinish, so RewardError runs before the finish or no-finish handlers.
    /// </summary>
    public void AdShowError()
    {
        if (RewardError != null)
        {
            RewardError();
            RewardError = null;
        }
    }

    /// <summary>
    /// One-shot counterpart of onRewardedAdShow, which invokes RewardShow without clearing it.
    /// </summary>
    public void AdShowSuccess()
    {
        if (RewardShow != null)
        {
            RewardShow();
            RewardShow = null;
        }

    }
    /// <summary>
    /// One-shot counterpart of onFullVideoAdShow, which leaves FullShow subscribed.
    /// </summary>
    public void FullShowSuccess()
    {
        if (FullShow != null)
        {
            FullShow();
            FullShow = null;
        }
    }

    /// <summary>
    /// Opens the SDK float window at screen position x, y; CloseCross removes it using the same
    /// empty-string argument.
    /// </summary>
    public void ShowCross(int x, int y)
    {
        lightGameSDK.ShowFloatWindow(x, y, "");
    }

    public void CloseCross()
    {
        lightGameSDK.DestoryFloatWindow("");
    }

    /// <summary>
    /// When the SDK's anti-addiction check reports ExitApp, the result is logged and the
    /// application quits.
    /// </summary>
    private sealed class LGAntiAddiGlobalCallback : ILGAntiAddictionGlobalCallback
    {
        public void onTriggerAntiAddiction(LGAntiAddictionGlobalResult result)
        {
            Debug.Log("是否关闭应用：" + result.ExitApp + ",errno:" + result.Errno + ",errmsg:" + result.ErrMsg);
            if (result.ExitApp)
            {
                Debug.Log("Application.Quit()");
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Only logs the verification outcome; no game state changes here.
    /// </summary>
    private sealed class RealNameVerifiedCallback : ILGRealNameVerifiedCallback
    {
        public void OnFail(LGSDKBaseResult result)
        {
            Debug.Log("RealNameVerified OnFail:" + result.Errno + ",errmsg:" + result.ErrMsg);
        }

        public void OnSuc(bool isAdult)
        {
            Debug.Log("RealNameVerified onSuc isAdult:" + isAdult);
        }
    }


    /// <summary>
    /// Runs after SDK init succeeds. It reaches the manager through Instance, so Awake must already
    /// have run. The reward and full-screen loads are guarded against duplicates, so repeating the
    /// Awake calls is harmless.
    /// </summary>
    private sealed class SdkInitCallback : ILGSdkInitCallback
    {
        public void OnInitSuccess()
        {
            Instance.LoadRewardAd();
            Instance.LoadFullScreenVideoAd();
            Instance.InitInfo();
            Instance.LoadStrategySplashAd();
            Instance.LoadNativeBannerAd();
            Instance.lightGameSDK.SetAntiAddictionGlobalCallback(new LGAntiAddiGlobalCallback());
            Instance.lightGameSDK.SetPrivacyPolicyCallback(
                new LGPrivacyPolicyCallback());
        }
    }

    /// <summary>
    /// When the user accepts the privacy policy, this returns the Android permissions the SDK
    /// should then request.
    /// </summary>
    private sealed class LGPrivacyPolicyCallback : ILGPrivacyPolicyCallback
    {
        public string[] onUserAgree()
        {
            Debug.Log("onUserAgree");
            return new string[] {
        "android.permission.READ_PHONE_STATE",
        "android.permission.WRITE_EXTERNAL_STORAGE",
        "android.permission.READ_EXTERNAL_STORAGE",
        "android.permission.ACCESS_COARSE_LOCATION",
        "android.permission.ACCESS_FINE_LOCATION"
    };
        }
    }

    /// <summary>
    /// Errors and strategy triggers are ignored; a loaded splash ad is shown at once with a no-op
    /// interaction listener.
    /// </summary>
    private sealed class StrategySplashAdCallback : ILGStrategySplashAdListener
    {
        public void OnError(int code, string message)
        {
        }

        public void OnTriggerSplashStrategy(int code, string message)
        {
        }

        public void OnSplashAdLoad(LGSplashAd ad)
        {
            LightGameSdkHelper.LightGameSDK.GetADManager().ShowSplashAd(ad,
                new SplashAdInteractionCallback());
        }
    }

    /// <summary>
    /// Every splash interaction is ignored, so splash clicks, skips and closes have no effect on
    /// game state.
    /// </summary>
    private sealed class SplashAdInteractionCallback : ILGSplashAdInteractionListener
    {
        public void OnAdClicked(int var2)
        {
        }

        public void OnAdShow(int var2)
        {
        }

        public void OnAdSkip()
        {
        }

        public void OnAdTimeOver()
        {
        }

        public void OnAdClose()
        {
        }
    }

    /// <summary>
    /// Receives the banner load result; errors are only logged.
    /// </summary>
    private sealed class LGNativeBannerAdCallback : ILGNativeBannerAdCallback
    {
        public void OnError(int code, string message)
        {
            Debug.LogError("OnNativeAdError--message: "+message+"--code = "+code);
        }

        public void OnNativeAdLoad(AndroidJavaObject list, LGNativeAd ad)
        {
            // The Java list is queried through JNI. Only its first element is kept, and an empty
            // list leaves any earlier banner object unchanged.
            if (list.Call<int>("size") > 0)
            {
                Instance.lgNativeBannerAdObj =
                    list.Call<AndroidJavaObject>("get", 0);
            }
            Debug.Log("OnNativeAdLoad");
        }
    }

    /// <summary>
    /// Logs banner show, click and dismiss only.
    /// </summary>
    private sealed class NativeAdInteractionCallback : ILGNativeAdInteractionCallback
    {
        public void OnAdShow()
        {
            Debug.Log("NativeAd show");
        }

        public void OnAdClicked()
        {
            Debug.Log("NativeAd click");
        }

        public void OnAdDismiss()
        {
            Debug.Log("NativeAd close");
        }
    }

    /// <summary>
    /// Every level field is a fixed local value, so each call sends the same gt_init_info payload.
    /// </summary>
    public void InitInfo()
    {
        var lev = -1;
        var maxLev = -1;
        var playId = 1;
        var playLev = -1;
        var maxPlayId = 1;
        var maxPlayLev = 1;
        // The JSON is built by string concatenation; the values here are all integers, so nothing
        // needs escaping.
        LGLogManager.OnEventV3("gt_init_info",
            "{\"lev\":" + lev + " ,\"max_lev\": " + maxLev +
            ",\"play_id\": " + playId + ",\"play_lev\": " + playLev +
            ",\"max_play_id\": " + maxPlayId + ",\"max_play_lev\": " + maxPlayLev +
            "}");
    }

    /// <summary>
    /// type 1 selects the rewarded label and codeID, type 2 selects the full-screen label and
    /// fullCodeId, and any other value keeps the rewarded defaults. For example, AdRequest(2) sends
    /// ad_type 插屏 with rit_id parsed from fullCodeId.
    /// </summary>
    public void AdRequest(int type)
    {
        var lev = -1;
        var maxLev = -1;
        var playId = 1;
        var playLev = -1;
        var maxPlayId = 1;
        var maxPlayLev = 1;
        var adType = "激励视频";
        // int.Parse throws FormatException or OverflowException if the slot ID is not an integer
        // that fits in int.
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        LGLogManager.OnEventV3("gt_ad_request",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"rit_id\": " + ritId + "}");
    }

    /// <summary>
    /// Called by the load callbacks: a failure passes the SDK error code as text, and a success
    /// passes "2000". For example, a rewarded load success sends ad_type 激励视频 with ad_code "2000".
    /// </summary>
    public void AdSend(int type, string code)
    {
        var lev = -1;
        var maxLev = -1;
        var playId = 1;
        var playLev = -1;
        var maxPlayId = 1;
        var maxPlayLev = 1;
        var adType = "激励视频";
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        LGLogManager.OnEventV3("gt_ad_send",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"rit_id\": " + ritId + ",\"ad_code\": \"" + code +
            "\"}");
    }

    /// <summary>
    /// adPosition and adPositionType are placed inside quotes without escaping, so they must not
    /// contain double quotes or backslashes, or the payload is no longer valid JSON.
    /// </summary>
    public void AdButtonShow(int type, string adPosition, string adPositionType)
    {
        var lev = -1;
        var maxLev = -1;
        var playId = 1;
        var playLev = -1;
        var maxPlayId = 1;
        var maxPlayLev = 1;
        var adType = "激励视频";
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        LGLogManager.OnEventV3("gt_ad_button_show",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"ad_position\": \"" + adPosition + "\",\"ad_position_type\": \"" +
            adPositionType + "\",\"rit_id\": " + ritId + "}");
    }

    /// <summary>
    /// Sends the same fields as AdButtonShow under the event name gt_ad_button_click.
    /// </summary>
    public void AdButtonClick(int type, string adPosition, string adPositionType)
    {
        var lev = -1;
        var maxLev = -1;
        var playId = 1;
        var playLev = -1;
        var maxPlayId = 1;
        var maxPlayLev = 1;
        var adType = "激励视频";
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        LGLogManager.OnEventV3("gt_ad_button_click",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"ad_position\": \"" + adPosition + "\",\"ad_position_type\": \"" +
            adPositionType + "\",\"rit_id\": " + ritId + "}");
    }

    /// <summary>
    /// Sends the button fields plus rit_scene, which is always 5 here.
    /// </summary>
    public void AdShow(int type, string adPosition, string adPositionType)
    {
        int lev = -1;
        int maxLev = -1;
        int playId = 1;
        int playLev = -1;
        int maxPlayId = 1;
        int maxPlayLev = 1;
        var adType = "激励视频";
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        var ritScene = 5;
        LGLogManager.OnEventV3("gt_ad_show",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"ad_position\": \"" + adPosition + "\",\"ad_position_type\": \"" +
            adPositionType + "\",\"rit_id\": " + ritId +
            ",\"rit_scene\": " + ritScene + "}");
    }

    /// <summary>
    /// result is inserted as ad_result without escaping, under the same quoting rule as the other
    /// string arguments.
    /// </summary>
    public void AdShowEnd(int type, string adPosition, string adPositionType,string result)
    {
        int lev = -1;
        int maxLev = -1;
        int playId = 1;
        int playLev = -1;
        int maxPlayId = 1;
        int maxPlayLev = 1;
        var adType = "激励视频";
        var ritId = int.Parse(codeID);
        if (type == 1)
        {
            adType = "激励视频";
            ritId = int.Parse(codeID);
        }
        else if (type == 2)
        {
            adType = "插屏";
            ritId = int.Parse(fullCodeId);
        }
        LGLogManager.OnEventV3("gt_ad_show_end",
            "{\"lev\": " + lev +
            ",\"max_lev\": " + maxLev + ",\"play_id\": " + playId +
            ",\"play_lev\": " + playLev + ",\"max_play_id\": " + maxPlayId +
            ",\"max_play_lev\": " + maxPlayLev + ",\"ad_type\": \"" + adType +
            "\",\"ad_position\": \"" + adPosition + "\",\"ad_position_type\": \"" +
            adPositionType + "\",\"rit_id\": " + ritId + ",\"ad_result\": \"" +
            result + "\"}");
    }


    /// <summary>
    /// levelIndex comes from the "level" preference and defaults to 1 when the key has never been
    /// written.
    /// </summary>
    public void StartPlay(string type, string name)
    {
        var lev = PlayerPrefs.GetInt("level", 1);
        LGLogManager.OnEventV3("gt_start_play",
            "{\"levelIndex\":" + lev + ",\"levelType\":\"" +
            type + "\",\"targetName\":\"" + name + "\"}");
    }

    /// <summary>
    /// Uses the same "level" preference as StartPlay, so the start and end events of one run report
    /// the same index unless the level is saved in between.
    /// </summary>
    public void EndPlay(string type, string result)
    {
        var lev = PlayerPrefs.GetInt("level", 1);
        LGLogManager.OnEventV3("gt_end_play",
            "{\"levelIndex\":" + lev + ",\"levelType\":\"" + type +
            "\",\"result\":\"" + result + "\"}");
    }

    /// <summary>
    /// The caller supplies the level index here instead of it being read from preferences.
    /// </summary>
    public void EndGuess(int index, string result)
    {
        LGLogManager.OnEventV3("gt_end_guess",
            "{\"levelIndex\":" + index + ",\"levelResult\":\"" + result + "\"" +
            "}");
    }

    /// <summary>
    /// The level is read from a per-target key; for name "cat" the key is "level_cat", defaulting
    /// to 1.
    /// </summary>
    public void EndFriends(string name, string result)
    {
        var lev = PlayerPrefs.GetInt("level_" + name, 1);
        LGLogManager.OnEventV3("gt_end_friends",
            "{\"levelIndex\":" + lev + ",\"targetName\":" + "\"" + name +
            "\",\"levelResult\":\"" + result + "\"" + "}");
    }

    /// <summary>
    /// Sends a single result field under the event name EnterValent.
    /// </summary>
    public void EnterValentineMap(string result)
    {
        LGLogManager.OnEventV3("EnterValent",
            "{" + "\"result\":\"" + result + "\"" + "}");
    }

    #region 激励视频

    /// <summary>
    /// These are static fields on AbsMediationRewardVideoAd, so each registration replaces the
    /// previous handlers. It runs from the cached callback in LoadRewardAd.
    /// </summary>
    private void RegisterRewardVideoAdInteractionListener()
    {
        AbsMediationRewardVideoAd.MediationRewardAd_OnRewardedAdShow_Interaction = onRewardedAdShow;
        AbsMediationRewardVideoAd.MediationRewardAd_OnRewardedAdClosed_Interaction = onRewardedAdClosed;
        AbsMediationRewardVideoAd.MediationRewardAd_OnVideoError_Interaction = onVideoError;
        AbsMediationRewardVideoAd.MediationRewardAd_OnRewardVerify_Interaction = onRewardVerify;
        AbsMediationRewardVideoAd.Android_MediationRewardAd_onSkippedVideo_Interaction = Android_onSkippedVideo;
        AbsMediationRewardVideoAd.Android_MediationRewardAd_OnRewardClick_Interaction = Android_onRewardClick;
        AbsMediationRewardVideoAd.Android_MediationRewardAd_OnVideoComplete_Interaction = Android_onVideoComplete;
    }


    /// <summary>
    /// 展示广告回调
    /// </summary>
    void onRewardedAdShow()
    {
        // Invokes RewardShow but leaves it subscribed, unlike AdShowSuccess.
        Debug.Log("onRewardedAdShow");
        if (instance.RewardShow != null)
        {
            instance.RewardShow();
        }
    }

    /// <summary>
    /// 点击广告
    /// </summary>
    void Android_onRewardClick()
    {
        // Clicks are only logged and change no state.
        Debug.Log("onRewardClick");
    }

    /// <summary>
    /// 关闭广告回调
    /// </summary>
    void onRewardedAdClosed()
    {
        // Closing is where the reward is settled: ExRewardFinish reads the AdComplete value set by
        // the verify or complete callbacks, then the reference is dropped again.
        Debug.Log("onRewardedAdClosed");
        instance.ExRewardFinish();
        DisposeAds();
    }

    /// <summary>
    /// 播放完成回调
    /// 注意：该回调只代表视频播放完成，若想获取广告激励，请使用onRewardVerify
    /// </summary>
    void Android_onVideoComplete()
    {
        // Marks completion, so closing after full playback takes the reward path even if no verify
        // callback arrives.
        Debug.Log("onVideoComplete");
        DisposeAds();
        instance.AdComplete = true;
    }

    /// <summary>
    /// 广告失败回调
    /// </summary>
    void onVideoError()
    {
        // Drops the ad, fires the one-shot RewardError, then lets ExRewardFinish pick a branch
        // from AdComplete and request a new ad.
        Debug.Log("onVideoError");
        DisposeAds();
        instance.AdShowError();
        instance.ExRewardFinish();
    }

    /// <summary>
    /// 获取激励回调
    /// </summary>
    /// <param name="rewardVerify"></param>
    /// <param name="rewardAmount"></param>
    /// <param name="rewardName"></param>
    void onRewardVerify(bool rewardVerify, float rewardAmount,
        string rewardName)
    {
        // The reward values are only logged; the result that counts is AdComplete becoming true
        // for ExRewardFinish.
        Debug.Log("onFullVideoAdShow : rewardVerify = " + rewardVerify +
                  "--rewardAmount = " + rewardAmount + "--rewardName = " +
                  rewardName);
        DisposeAds();
        instance.AdComplete = true;
    }

    /// <summary>
    /// 跳过回调
    /// </summary>
    void Android_onSkippedVideo()
    {
        // A skip drops the reference but leaves AdComplete unchanged, so the later close pays out
        // only if a completion signal already came.
        Debug.Log("onSkippedVideo");
        DisposeAds();
    }

    /// <summary>
    /// Requests at most one rewarded ad at a time: it returns while a request is pending or an
    /// unused ad is held. The result callbacks are static fields on AbsMediationAdService and are
    /// reassigned on every call.
    /// </summary>
    public void LoadRewardAd()
    {
        if (isLoadingAd)
        {
            Debug.Log("广告正在加载中...");
            return;
        }

        if (_mediationRewardVideoAd != null)
        {
            Debug.Log("广告已经加载");
            return;
        }

        // The loading flag is cleared first so that the retry call below passes the isLoadingAd
        // guard.
        AbsMediationAdService.Mediation_RewardVideoAd_OnError =
            (int code, string message) =>
            {
                isLoadingAd = false;
                Debug.Log("OnRewardVideoAdError-- code : " + code +
                          "--message : " + message);
                instance.couldShow = false;
                // Retry sequence: with loadedNumber at 0 the retry runs and the count becomes 1,
                // and so on up to 3; at 3 no retry is made and the count returns to 0.
                if (instance.loadedNumber < 3)
                {
                    instance.LoadRewardAd();
                    instance.loadedNumber++;
                }
                else
                {
                    instance.loadedNumber = 0;
                }
                // Every failure, retried or not, is reported through AdSend with the SDK error
                // code.
                instance.AdSend(1, code.ToString());
            };
        AbsMediationAdService.Mediation_RewardVideoAd_OnRewardVideoAdLoad =
            (AbsMediationRewardVideoAd rewardVideoAd) =>
            {
                isLoadingAd = false;
                Debug.Log("OnRewardVideoAdLoad");
                // The loaded ad is stored and marked showable, but interaction listeners are
                // registered only when the cached callback fires.
                _mediationRewardVideoAd = rewardVideoAd;
                instance.couldShow = true;
                instance.loadedNumber = 0;
                instance.AdSend(1, "2000");
            };

        AbsMediationAdService.Mediation_RewardVideoAd_OnRewardVideoAdCached =
            (AbsMediationRewardVideoAd rewardVideoAd) =>
            {
                isLoadingAd = false;
                Debug.Log("OnRewardVideoAdCached");
                _mediationRewardVideoAd = rewardVideoAd;
                // Without this registration, closes, errors and rewards from this ad would not
                // reach ExRewardFinish.
                RegisterRewardVideoAdInteractionListener();
            };
        // Builds the request for an express rewarded ad in the orientation coded as 1, with a
        // fixed user ID and a reward of 5 units.
        LGMediationRewardVideoAdDTO rewardDTO = new LGMediationRewardVideoAdDTO();
        rewardDTO.android_AdId = codeID;
        rewardDTO.ios_AdId = codeID;
        rewardDTO.videoPlayOrientation = 1; // 参考VideoPlayOrientation类
        rewardDTO.isExpressAd = true;
        rewardDTO.userID = "user123";
        rewardDTO.rewardName = "金币";
        rewardDTO.rewardAmount = 5;
        rewardDTO.mediaExtra = "media_extra";

        LightGameSdkHelper.LightGameSDK.GetMediationAdService()
            .LoadRewardVideoAd(rewardDTO);
        // The flag is set after the request is issued and cleared by whichever of the three
        // callbacks fires.
        isLoadingAd = true;
    }

    /// <summary>
    /// Does nothing while a load is pending or no ad is held. Otherwise it starts playback, marks
    /// the ad as on screen and clears couldShow.
    /// </summary>
    public void ShowRewardAd()
    {
        if (isLoadingAd)
        {
            Debug.Log("广告正在加载中...");
            return;
        }

        if (_mediationRewardVideoAd == null)
        {
            Debug.Log("请先加载广告");
            return;
        }

        _mediationRewardVideoAd.showRewardVideoAd();
        inAd = true;
        couldShow = false;
    }

    /// <summary>
    /// Only drops the reference; the next LoadRewardAd can then issue a fresh request.
    /// </summary>
    public void DisposeAds()
    {
        _mediationRewardVideoAd = null;
    }

    /// <summary>
    /// Skipped while an unshown banner object is held; requests a 100 by 100 image for bannerId.
    /// </summary>
    private void LoadNativeBannerAd()
    {
        if (lgNativeBannerAdObj != null)
        {
            return;
        }

        var nativeBannerDTO = new LGNativeBannerAdDTO();
        nativeBannerDTO.SetCodeID(bannerId);
        nativeBannerDTO.SetExpectedImageSize(
            new LGBaseConfigAdDTO.ExpectedImageSize(100, 100));
        LightGameSdkHelper.LightGameSDK.GetADManager()
            .LoadNativeAd(nativeBannerDTO, new LGNativeBannerAdCallback());
    }

    /// <summary>
    /// Hands the stored banner to the Java-side manager for the current activity, then clears it.
    /// The banner is therefore shown once, and LoadNativeBannerAd must run again before the next
    /// show.
    /// </summary>
    public void ShowNativeBannerAd()
    {
        if (lgNativeBannerAdObj == null)
        {
            Debug.LogError("请先加载广告");
            return;
        }

        // GetNativeAdManager also fills in activity, which the call below needs.
        if (mNativeAdManager == null) mNativeAdManager = GetNativeAdManager();
        mNativeAdManager.Call("showNativeBannerAd", activity,
            lgNativeBannerAdObj);
        lgNativeBannerAdObj = null;
    }

    /**
   * 获取Android端NativeAdManager
   */
    public AndroidJavaObject GetNativeAdManager()
    {
        if (mNativeAdManager != null) return mNativeAdManager;

        if (activity == null) activity = LightGameSDK.GetActivity();
        var nativeAdManagerJc = new AndroidJavaClass(
            "com.bytedance.android.NativeAdManager");
        mNativeAdManager = nativeAdManagerJc
            .CallStatic<AndroidJavaObject>("getNativeAdManager");

        return mNativeAdManager;
    }

    #endregion

    #region 全屏视频

    /// <summary>
    /// Same structure as LoadRewardAd, for the full-screen slot: guarded against duplicates, static
    /// callbacks reassigned each call, and up to three automatic retries.
    /// </summary>
    public void LoadFullScreenVideoAd()
    {
        if (isLoadingAdFull)
        {
            Debug.Log("广告正在加载中...");
            return;
        }

        if (_mediationFullScreenVideoAd != null)
        {
            Debug.Log("广告已经加载");
            return;
        }

        AbsMediationAdService.Mediation_FullScreenVideoAd_OnError =
            (int code, string message) =>
            {
                isLoadingAdFull = false;
                Debug.Log("OnFullScreenError-- code : " + code +
                          "--message : " + message);
                // Retries follow the same sequence as for rewarded ads: counts 0, 1 and 2 retry,
                // and an error at 3 resets the counter without retrying.
                if (instance.fullLoadedNumber < 3)
                {
                    instance.LoadFullScreenVideoAd();
                    instance.fullLoadedNumber++;
                }
                else
                {
                    instance.fullLoadedNumber = 0;
                }
                instance.couldShowFull = false;
                instance.AdSend(2, code.ToString());
            };
        AbsMediationAdService.Mediation_FullScreenVideoAd_OnFullScreenVideoAdLoad =
            (AbsMediationFullScreenVideoAd fullscreenVideoAd) =>
            {
                // The success path resets the retry count, reports "2000" through AdSend(2, ...)
                // and marks the ad showable.
                isLoadingAdFull = false;
                Debug.Log("OnFullScreenAdLoad");
                _mediationFullScreenVideoAd = fullscreenVideoAd;
                instance.fullLoadedNumber = 0;
                instance.AdSend(2, "2000");
                instance.couldShowFull = true;
            };

        AbsMediationAdService.Mediation_FullScreenVideoAd_OnFullScreenVideoAdCached =
            (AbsMediationFullScreenVideoAd fullscreenVideoAd) =>
            {
                isLoadingAdFull = false;
                Debug.Log("OnFullScreenAdCached");
                _mediationFullScreenVideoAd = fullscreenVideoAd;
                // As for rewarded ads, the interaction listeners are attached only once the ad is
                // cached.
                RegisterFullScreenVideoAdInteractionListener();
            };
        LGMediationFullScreenVideoAdDTO fullscreenAdDTO =
            new LGMediationFullScreenVideoAdDTO();
        fullscreenAdDTO.android_AdId = fullCodeId;
        fullscreenAdDTO.ios_AdId = fullCodeId;
        fullscreenAdDTO.videoPlayOrientation = 1; // 参考VideoPlayOrientation类
        // Unlike the rewarded request, this one asks for a non-express ad.
        fullscreenAdDTO.isExpressAd = false;
        LightGameSdkHelper.LightGameSDK.GetMediationAdService()
            .LoadFullScreenVideoAd(fullscreenAdDTO);
        isLoadingAdFull = true;
    }


    /// <summary>
    /// Returns false while a load is pending or no ad is held, and true once playback has been
    /// requested. couldShowFull is not changed here; the full-screen Ex methods clear it.
    /// </summary>
    public bool ShowFullScreenVideoAd()
    {
        if (isLoadingAdFull)
        {
            Debug.Log("广告正在加载中...");
            return false;
        }

        if (_mediationFullScreenVideoAd == null)
        {
            Debug.Log("请先加载广告");
            return false;
        }

        _mediationFullScreenVideoAd.showFullScreenVideoAd();
        inFullAd = true;
        return true;
    }

    /// <summary>
    /// Static assignments again, so each cached full-screen ad replaces the previous listeners.
    /// </summary>
    private void RegisterFullScreenVideoAdInteractionListener()
    {
        AbsMediationFullScreenVideoAd.MediationFullScreenVideoAd_OnFullVideoAdShow_Interaction =
            onFullVideoAdShow;
        AbsMediationFullScreenVideoAd.MediationFullScreenVideoAd_OnFullVideoAdClick_Interaction =
            onFullVideoAdClick;
        AbsMediationFullScreenVideoAd.MediationFullScreenVideoAd_OnFullVideoAdClosed_Interaction =
            onFullVideoAdClosed;
        AbsMediationFullScreenVideoAd.MediationFullScreenVideoAd_OnVideoError_Interaction =
            onFullVideoError;
        AbsMediationFullScreenVideoAd.Android_MediationFullScreenVideoAd_OnSkippedVideo_Interaction =
            Android_onFullSkippedVideo;
        AbsMediationFullScreenVideoAd.Android_MediationFullScreenVideoAd_OnVideoComplete_Interaction =
            Android_onFullVideoComplete;
        AbsMediationFullScreenVideoAd.iOS_MediationFullScreenVideoAd_OnVideoWillPresentFullScreenModal_Interaction =
            iOS_OnVideoWillPresentFullScreenModal;
    }

    /// <summary>
    /// 展示广告回调
    /// </summary>
    void onFullVideoAdShow()
    {
        // Invokes FullShow without clearing it; FullShowSuccess is the one-shot variant.
        Debug.Log("onFullVideoAdShow");
        if (instance.FullShow != null)
        {
            instance.FullShow();
        }
    }

    /// <summary>
    /// 点击广告回调
    /// </summary>
    void onFullVideoAdClick()
    {
        // A click only drops the reference; the game handlers run when the ad closes.
        Debug.Log("onFullVideoAdClick");
        DisposeFullAds();
    }

    /// <summary>
    /// 关闭回调
    /// </summary>
    void onFullVideoAdClosed()
    {
        // The reference is dropped before ExFullFinish, which drops it again and then requests the
        // next ad.
        Debug.Log("onFullVideoAdClosed");
        DisposeFullAds();
        instance.ExFullFinish();
    }

    /// <summary>
    /// 播放完成回调
    /// 注意：该回调只代表视频播放完成，若想获取广告激励，请使用onRewardVerify 如果没有激励阶段请不要使用此回调
    /// </summary>
    void Android_onFullVideoComplete()
    {
        // Completion triggers no game handler; FullFinish waits for the close callback.
        Debug.Log("onVideoComplete");
        DisposeFullAds();
    }

    /// <summary>
    /// 广告失败回调
    /// </summary>
    void onFullVideoError()
    {
        // A playback error ends in ExFullError, which fires FullError and reloads.
        Debug.Log("onVideoError");
        DisposeFullAds();
        instance.ExFullError();
    }

    /// <summary>
    /// 跳过回调
    /// </summary>
    void Android_onFullSkippedVideo()
    {
        // A skip here does not call ExFullSkip, so FullSkip is not invoked by this path.
        Debug.Log("onSkippedVideo");
        DisposeFullAds();
    }

    /// <summary>
    /// 广告即将进入全屏视图回调
    /// </summary>
    void iOS_OnVideoWillPresentFullScreenModal()
    {
        // Drops the reference when the ad is about to present full screen on iOS.
        Debug.Log("OnVideoWillPresentFullScreenModal");
        DisposeFullAds();
    }


    /// <summary>
    /// Only drops the reference, which lets LoadFullScreenVideoAd issue a new request.
    /// </summary>
    public void DisposeFullAds()
    {
        _mediationFullScreenVideoAd = null;
    }

    #endregion

    #region 开屏

    /// <summary>
    /// Builds a splash slot for splashId that supports deep links and accepts 1080 by 1920 images;
    /// StrategySplashAdCallback shows the ad as soon as it loads.
    /// </summary>
    public void LoadStrategySplashAd()
    {
        var slot = new AdSlot.Builder().SetCodeId(instance.splashId)
            .SetSupportDeepLink(true)
            .SetImageAcceptedSize(1080, 1920)
            .Build();

        var lGAdManager = LightGameSdkHelper.LightGameSDK.GetADManager();
        Debug.Log("the adManager is ---" + lGAdManager);
        lGAdManager.loadStrategySplashAd(slot, new StrategySplashAdCallback());
    }

    #endregion

    #region 信息流

    /// <summary>
    /// Set true by LoadRewardAd and cleared by its error, load and cached callbacks; while it is
    /// true, both loading and showing are refused.
    /// </summary>
    private bool isLoadingAd;
    /// <summary>
    /// The held rewarded ad. While it is non-null, LoadRewardAd returns early; DisposeAds clears
    /// it.
    /// </summary>
    private AbsMediationRewardVideoAd _mediationRewardVideoAd;
    /// <summary>
    /// Full-screen counterpart of isLoadingAd, set in LoadFullScreenVideoAd.
    /// </summary>
    private bool isLoadingAdFull;
    /// <summary>
    /// The held full-screen ad. While it is non-null, LoadFullScreenVideoAd returns early;
    /// DisposeFullAds clears it.
    /// </summary>
    private AbsMediationFullScreenVideoAd _mediationFullScreenVideoAd;
    private LGNativeAd lgNativeBannerAd;
    /// <summary>
    /// Banner object filled by LGNativeBannerAdCallback and cleared by ShowNativeBannerAd.
    /// </summary>
    private AndroidJavaObject lgNativeBannerAdObj;
    /// <summary>
    /// Java-side native ad manager, fetched once by GetNativeAdManager and then reused.
    /// </summary>
    private AndroidJavaObject mNativeAdManager;
    /// <summary>
    /// Current Android activity, assigned on the first GetNativeAdManager call and passed to the
    /// banner show call.
    /// </summary>
    private AndroidJavaObject activity;

    #endregion
}
