// Stand-in for the ByteDance LightGame SDK (ByteDance.Union): the ad service the game's TTADManager calls.
// Nothing fails, charges or signs in: Init and the init callback, ad loads that answer a frame later,
// reward and full-screen ads that play over the next frames, a splash that loads and shows, a native-ad
// list of one, a privacy policy the user agrees to; anti-addiction never fires. Each step prints a line.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ByteDance.Union
{
    public class LightGameSDK
    {
        public static void Init(LightGameConfig config)
        {
            Console.WriteLine("[LightGameSDK] Init " + config.appName + " (app " + config.appId + ", channel " + config.channel + ")");
        }

        public static void RequestPermissionIfNecessary() { }

        public static AndroidJavaObject GetActivity() { return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity"); }

        public LGAdManager GetADManager() { return new LGAdManager(); }

        public AbsMediationAdService GetMediationAdService() { return new AbsMediationAdService(); }

        public void AddSdkInitCallback(ILGSdkInitCallback callback)
        {
            Console.WriteLine("[LightGameSDK] init success");
            callback.OnInitSuccess();
        }

        public void SetAntiAddictionGlobalCallback(ILGAntiAddictionGlobalCallback callback) { }

        public void SetPrivacyPolicyCallback(ILGPrivacyPolicyCallback callback)
        {
            Console.WriteLine("[LightGameSDK] privacy policy agreed, permissions: " + string.Join(", ", callback.onUserAgree()));
        }

        public void ShowFloatWindow(int x, int y, string extra) { Console.WriteLine("[LightGameSDK] float window shown at (" + x + ", " + y + ")"); }

        public void DestoryFloatWindow(string extra) { Console.WriteLine("[LightGameSDK] float window closed"); }
    }

    public static class LightGameSdkHelper
    {
        public static LightGameSDK LightGameSDK { get; } = new LightGameSDK();
    }

    public class LightGameConfig
    {
        public enum LoginMode { NO_USE_LOGIN }

        internal string appId, appName, channel;

        public class Builder
        {
            readonly LightGameConfig config = new LightGameConfig();

            public Builder AppID(string appId) { config.appId = appId; return this; }
            public Builder AppName(string appName) { config.appName = appName; return this; }
            public Builder Channel(string channel) { config.channel = channel; return this; }
            public Builder Debug(bool debug) { return this; }
            public Builder AppCompanyName(string name) { return this; }
            public Builder AppPrivacyTime(PrivacyTime privacyTime, PrivacyTime userAgreementTime) { return this; }
            public Builder LoginMode(LightGameConfig.LoginMode mode) { return this; }
            public Builder AppCompanyRegisterAddress(string address) { return this; }
            public LightGameConfig Build() { return config; }
        }
    }

    public class PrivacyTime
    {
        public PrivacyTime(int year, int month, int day) { }
    }

    public static class ApmAgent
    {
        public static void Init() { }
    }

    public static class LGLogManager
    {
        public static void OnEventV3(string name, string json) { Console.WriteLine("[Analytics] " + name + " " + json); }
    }

    public class LGAdManager
    {
        /// <summary>
        /// The listener hears OnSplashAdLoad before this call returns and never hears OnError,
        /// where a real ad load answers after a network request and can fail.
        /// </summary>
        public void loadStrategySplashAd(AdSlot slot, ILGStrategySplashAdListener listener)
        {
            Console.WriteLine("[Ad] splash loaded " + slot.codeId);
            listener.OnSplashAdLoad(new LGSplashAd());
        }

        /// <summary>
        /// OnAdShow and OnAdClose both arrive before this returns, with no time on screen, no skip
        /// and no time-over event.
        /// </summary>
        public void ShowSplashAd(LGSplashAd ad, ILGSplashAdInteractionListener listener)
        {
            Console.WriteLine("[Ad] splash shown");
            listener.OnAdShow(0);
            listener.OnAdClose();
        }

        public void LoadNativeAd(LGNativeBannerAdDTO dto, ILGNativeBannerAdCallback callback)
        {
            Console.WriteLine("[Ad] native ad loaded " + dto.codeId);
            callback.OnNativeAdLoad(new AndroidJavaObject(new NativeAdList()), new LGNativeAd());
        }
    }

    /// <summary>The Java list of native ads, as the engine's Android bridge calls it (size, get).</summary>
    internal class NativeAdList
    {
        readonly List<AndroidJavaObject> ads = new List<AndroidJavaObject> { new AndroidJavaObject("com.bytedance.sdk.openadsdk.TTFeedAd") };

        public int size() { return ads.Count; }
        public AndroidJavaObject get(int index) { return ads[index]; }
    }

    public class AbsMediationAdService
    {
        public static Action<int, string> Mediation_RewardVideoAd_OnError;
        public static Action<AbsMediationRewardVideoAd> Mediation_RewardVideoAd_OnRewardVideoAdLoad;
        public static Action<AbsMediationRewardVideoAd> Mediation_RewardVideoAd_OnRewardVideoAdCached;
        public static Action<int, string> Mediation_FullScreenVideoAd_OnError;
        public static Action<AbsMediationFullScreenVideoAd> Mediation_FullScreenVideoAd_OnFullScreenVideoAdLoad;
        public static Action<AbsMediationFullScreenVideoAd> Mediation_FullScreenVideoAd_OnFullScreenVideoAdCached;

        /// <summary>
        /// Every load succeeds one frame later and the error action is never raised, where a real
        /// load waits on the network and can fail.
        /// </summary>
        public void LoadRewardVideoAd(LGMediationRewardVideoAdDTO dto)
        {
            var ad = new AbsMediationRewardVideoAd(dto);
            SdkRunner.Later(() =>
            {
                Console.WriteLine("[Ad] reward video loaded " + dto.android_AdId);
                Mediation_RewardVideoAd_OnRewardVideoAdLoad?.Invoke(ad);
                Mediation_RewardVideoAd_OnRewardVideoAdCached?.Invoke(ad);
            });
        }

        public void LoadFullScreenVideoAd(LGMediationFullScreenVideoAdDTO dto)
        {
            var ad = new AbsMediationFullScreenVideoAd();
            SdkRunner.Later(() =>
            {
                Console.WriteLine("[Ad] full-screen video loaded " + dto.android_AdId);
                Mediation_FullScreenVideoAd_OnFullScreenVideoAdLoad?.Invoke(ad);
                Mediation_FullScreenVideoAd_OnFullScreenVideoAdCached?.Invoke(ad);
            });
        }
    }

    public class AbsMediationRewardVideoAd
    {
        public static Action MediationRewardAd_OnRewardedAdShow_Interaction;
        public static Action MediationRewardAd_OnRewardedAdClosed_Interaction;
        public static Action MediationRewardAd_OnVideoError_Interaction;
        public static Action<bool, float, string> MediationRewardAd_OnRewardVerify_Interaction;
        public static Action Android_MediationRewardAd_onSkippedVideo_Interaction;
        public static Action Android_MediationRewardAd_OnRewardClick_Interaction;
        public static Action Android_MediationRewardAd_OnVideoComplete_Interaction;

        readonly LGMediationRewardVideoAdDTO dto;

        internal AbsMediationRewardVideoAd(LGMediationRewardVideoAdDTO dto) { this.dto = dto; }

        /// <summary>
        /// Show, verify, complete and close come on four frames in a row, the reward is always
        /// verified, and the skip and click actions are never raised.
        /// </summary>
        public void showRewardVideoAd()
        {
            SdkRunner.Later(
                () => SdkRunner.Say("reward video shown", MediationRewardAd_OnRewardedAdShow_Interaction),
                () => SdkRunner.Say("reward verified: " + dto.rewardAmount + " " + dto.rewardName,
                    () => MediationRewardAd_OnRewardVerify_Interaction?.Invoke(true, dto.rewardAmount, dto.rewardName)),
                () => SdkRunner.Say("reward video complete", Android_MediationRewardAd_OnVideoComplete_Interaction),
                () => SdkRunner.Say("reward video closed", MediationRewardAd_OnRewardedAdClosed_Interaction));
        }
    }

    public class AbsMediationFullScreenVideoAd
    {
        public static Action MediationFullScreenVideoAd_OnFullVideoAdShow_Interaction;
        public static Action MediationFullScreenVideoAd_OnFullVideoAdClick_Interaction;
        public static Action MediationFullScreenVideoAd_OnFullVideoAdClosed_Interaction;
        public static Action MediationFullScreenVideoAd_OnVideoError_Interaction;
        public static Action Android_MediationFullScreenVideoAd_OnSkippedVideo_Interaction;
        public static Action Android_MediationFullScreenVideoAd_OnVideoComplete_Interaction;
        public static Action iOS_MediationFullScreenVideoAd_OnVideoWillPresentFullScreenModal_Interaction;

        internal AbsMediationFullScreenVideoAd() { }

        public void showFullScreenVideoAd()
        {
            SdkRunner.Later(
                () => SdkRunner.Say("full-screen video shown", MediationFullScreenVideoAd_OnFullVideoAdShow_Interaction),
                () => SdkRunner.Say("full-screen video complete", Android_MediationFullScreenVideoAd_OnVideoComplete_Interaction),
                () => SdkRunner.Say("full-screen video closed", MediationFullScreenVideoAd_OnFullVideoAdClosed_Interaction));
        }
    }

    /// <summary>Runs the SDK's answers on later frames, from a hidden root object (made again after a reset).</summary>
    internal class SdkRunner : MonoBehaviour
    {
        static SdkRunner runner;

        /// <summary>Runs each step on its own frame, the first on the next frame.</summary>
        internal static void Later(params Action[] steps)
        {
            if (runner == null)
            {
                runner = new GameObject("[LightGameSDK]").AddComponent<SdkRunner>();
            }
            runner.StartCoroutine(Steps(steps));
        }

        static IEnumerator Steps(Action[] steps)
        {
            foreach (Action step in steps)
            {
                yield return null;
                step();
            }
        }

        internal static void Say(string line, Action callback)
        {
            Console.WriteLine("[Ad] " + line);
            callback?.Invoke();
        }
    }

    public class LGMediationRewardVideoAdDTO
    {
        public string android_AdId;
        public string ios_AdId;
        public int videoPlayOrientation;
        public bool isExpressAd;
        public string userID;
        public string rewardName;
        public int rewardAmount;
        public string mediaExtra;
    }

    public class LGMediationFullScreenVideoAdDTO
    {
        public string android_AdId;
        public string ios_AdId;
        public int videoPlayOrientation;
        public bool isExpressAd;
    }

    public class LGBaseConfigAdDTO
    {
        public class ExpectedImageSize
        {
            public ExpectedImageSize(int width, int height) { }
        }
    }

    public class LGNativeBannerAdDTO : LGBaseConfigAdDTO
    {
        internal string codeId;

        public void SetCodeID(string codeId) { this.codeId = codeId; }
        public void SetExpectedImageSize(ExpectedImageSize size) { }
    }

    public class AdSlot
    {
        internal string codeId;

        public class Builder
        {
            readonly AdSlot slot = new AdSlot();

            public Builder SetCodeId(string codeId) { slot.codeId = codeId; return this; }
            public Builder SetSupportDeepLink(bool support) { return this; }
            public Builder SetImageAcceptedSize(int width, int height) { return this; }
            public AdSlot Build() { return slot; }
        }
    }

    public class LGSplashAd { }

    public class LGNativeAd { }

    public class LGSDKBaseResult
    {
        public int Errno;
        public string ErrMsg;
    }

    public class LGAntiAddictionGlobalResult : LGSDKBaseResult
    {
        public bool ExitApp;
    }

    public interface ILGSdkInitCallback
    {
        void OnInitSuccess();
    }

    public interface ILGAntiAddictionGlobalCallback
    {
        void onTriggerAntiAddiction(LGAntiAddictionGlobalResult result);
    }

    public interface ILGRealNameVerifiedCallback
    {
        void OnFail(LGSDKBaseResult result);
        void OnSuc(bool isAdult);
    }

    public interface ILGPrivacyPolicyCallback
    {
        string[] onUserAgree();
    }

    public interface ILGStrategySplashAdListener
    {
        void OnError(int code, string message);
        void OnTriggerSplashStrategy(int code, string message);
        void OnSplashAdLoad(LGSplashAd ad);
    }

    public interface ILGSplashAdInteractionListener
    {
        void OnAdClicked(int type);
        void OnAdShow(int type);
        void OnAdSkip();
        void OnAdTimeOver();
        void OnAdClose();
    }

    public interface ILGNativeBannerAdCallback
    {
        void OnError(int code, string message);
        void OnNativeAdLoad(AndroidJavaObject list, LGNativeAd ad);
    }

    public interface ILGNativeAdInteractionCallback
    {
        void OnAdShow();
        void OnAdClicked();
        void OnAdDismiss();
    }
}
