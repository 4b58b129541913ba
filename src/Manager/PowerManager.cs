/*
 * Tracks an energy value from 0 to 100 stored in PlayerPrefs under "power". Callers spend it
 * through UsePower. It refills by one point a minute in the PowerCd coroutine, by offline minutes,
 * or all at once through a free charge or a rewarded ad. Init must run after Awake: it finds the
 * main-screen indicator and the popup, builds the popup's updateUi and fillPower delegates,
 * redraws the indicator, credits offline time and starts refilling. The updateUi delegate redraws
 * the popup and then calls the private UpdateUi, so one call refreshes both views, and PowerCd
 * waits until that delegate exists.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 电量管理 PowerManager
/// </summary>
public class PowerManager : MonoBehaviour
{
    private static PowerManager instance;
    public static PowerManager Instance { get { return instance; } }

    private Transform powerEnter;
    private Transform powerPop;
    [HideInInspector]
    public static int powerPerLevel = 14;
    /// <summary>
    /// The popup fill indexes this 0 (low), 1 (middle) and 2 (high), so it needs at least three
    /// sprites.
    /// </summary>
    public Sprite[] curPowerSprites;

    /// <summary>
    /// Both delegates are assigned in InitPowerPop and stay null until then; PowerCd polls updateUi
    /// for that reason.
    /// </summary>
    private Action updateUi;
    private Action fillPower;

    /// <summary>
    /// Stays true while PlugAnima loops, so UpdateUi does not start a second copy.
    /// </summary>
    private bool inPlug;
    /// <summary>
    /// Starts true so the Offline call in Init credits time. A pause sets it true again, so only
    /// the first Offline after each resume credits.
    /// </summary>
    private bool couldOffline = true;
    private int curTime;

    private void Awake()
    {
        instance = this;
    }
    public void Init()
    {
        // These lookups need a root object named "Canvas". InitPowerPop must follow them because
        // it reads powerPop.
        powerEnter = GameObject.Find("Canvas").transform.Find("Main").Find("power");
        powerPop = GameObject.Find("Canvas").transform.Find("powerPop");
        InitPowerPop();
        UpdateUi();
        Offline();
        UpdatePowerIe();
    }
    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            couldOffline = true;
        }
        else
        {
            // On resume, Offline runs by name after 0.6 seconds. Because of the couldOffline
            // check, resuming again without a pause in between credits nothing.
            Invoke("Offline", 0.6f);
        }
        
    }
    private void Offline()
    {
        if (!couldOffline)
        {
            return;
        }
        couldOffline = false;

        int second = TimeManager.Instance.GetOfflineSeconds();
        // One point per whole offline minute: 150 seconds gives 2, and GetPower caps the total at
        // 100.
        int count = second / 60;
        GetPower(count);
    }
    private void UpdateUi()
    {
        GameObject full = powerEnter.Find("bg").Find("full").gameObject;
        GameObject half = powerEnter.Find("bg").Find("half").gameObject;
        GameObject none = powerEnter.Find("bg").Find("null").gameObject;
        GameObject plug = powerEnter.Find("bg").Find("plug").gameObject;
        Text text = powerEnter.Find("count").GetComponent<Text>();
        Button button = powerEnter.Find("bg").GetComponent<Button>();

        full.SetActive(false);
        half.SetActive(false);
        none.SetActive(false);
        plug.SetActive(false);

        int power = PlayerPrefs.GetInt("power", 100);
        text.text = power + "%";

        if (power >= 100)
        { 
            // Stopping by string name matches the string-based StartCoroutine below, so the plug
            // loop ends once power is 14 or more.
            StopCoroutine("PlugAnima");
            inPlug = false;
            full.SetActive(true);
        }
        else if (power >= powerPerLevel)
        {
            StopCoroutine("PlugAnima");
            inPlug = false;
            half.SetActive(true);
        }
        else
        {
            none.SetActive(true);
            plug.SetActive(true);
            if (!inPlug)
            {
                StartCoroutine("PlugAnima");
            }
        }

        // UpdateUi runs on every change, so old listeners are cleared to keep exactly one click
        // handler.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            // If the guide has not been seen and power is 14 or more, only a tip appears. So the
            // first popup, with its guide, waits until power drops below the threshold.
            if (PlayerPrefs.GetInt("powerGuide", 0) == 1 || PlayerPrefs.GetInt("power", 100) < powerPerLevel)
            {
                OpenPowerPop();
            }
            else
            { 
                TipPop.GenerateTip("你还有电，一会儿再充", 0.5f);
            }
        });
    }
    IEnumerator PlugAnima()
    {
        inPlug = true;
        Transform plug = powerEnter.Find("bg").Find("plug");
        Transform image = plug.Find("image");
        Transform start = plug.Find("startPos");
        Transform end = plug.Find("endPos");
        // Kills any tween still running on the image before the loop restarts it.
        image.DOKill();
        // Each pass slides the plug from start to end in 0.7 s at full opacity, then fades it out
        // in 0.4 s. It repeats until UpdateUi stops it.
        while (true)
        {
            image.position = start.position;
            image.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            image.DOMove(end.position, 0.7f);
            yield return new WaitForSeconds(0.7f);
            image.GetComponent<Image>().DOFade(0, 0.4f);
            yield return new WaitForSeconds(0.4f);
        }
    }
    public void OpenPowerPop()
    {
        Button guideBtn = powerPop.Find("content").Find("guideBtn").GetComponent<Button>();
        // The free-charge button is hidden unless this is the first opening or the free charge is
        // still unused.
        guideBtn.gameObject.SetActive(false);
        powerPop.gameObject.SetActive(true);
        // From(0) animates the content from zero up to its current scale.
        powerPop.Find("content").DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        Transform gameBtnTrans = powerPop.Find("content").Find("GameBtn");
        // Stops any pulsing left from an earlier free charge and restores normal size.
        gameBtnTrans.DOKill();
        gameBtnTrans.localScale = Vector3.one;

        if (PlayerPrefs.GetInt("powerGuide", 0) == 0)
        {
            PlayerPrefs.SetInt("powerGuide", 1);
            guideBtn.gameObject.SetActive(true);
            GuideManager.Instance.ShowGuide(guideBtn.transform.Find("mask").GetComponent<RectTransform>(), "");
        }
        else if(PlayerPrefs.GetInt("FreePower", 1) == 1)
        {
            guideBtn.gameObject.SetActive(true);
        }
        guideBtn.onClick.RemoveAllListeners();
        guideBtn.onClick.AddListener(() =>
        {
            // Clearing FreePower means later popups no longer offer the free charge.
            PlayerPrefs.SetInt("FreePower", 0);
            guideBtn.interactable = false;
            StartCoroutine(Delay(1.5f, () =>
            {
                // The GameBtn pulse waits 1.5 s plus this tween's own 1.5 s delay, so it begins 3
                // s after the click. It then yoyos between 1 and 1.1 forever until OpenPowerPop
                // kills it.
                gameBtnTrans.DOScale(1.1f, 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo).SetDelay(1.5f);
                guideBtn.gameObject.SetActive(false);
            }));
            // fillPower stores 100 at once; only the bar animation takes time.
            fillPower();
        });
    }
    IEnumerator Delay(float time, Action action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
    private void InitPowerPop()
    {
        Transform content = powerPop.Find("content");
        Text title = content.Find("title").GetComponent<Text>();
        Button backBtn = content.Find("back").GetComponent<Button>();
        Transform timeTrans = content.Find("timeBg").Find("time");
        Transform fullTrans = content.Find("timeBg").Find("full");
        Text time = timeTrans.Find("time").GetComponent<Text>();
        Transform curPower = content.Find("power").Find("cur");
        Transform targetPower = content.Find("power").Find("target");
        Image curFill = curPower.Find("fill").GetComponent<Image>();
        Text curPowerCount = curPower.Find("powerCount").GetComponent<Text>();
        Button adBtn = content.Find("AdBtn").GetComponent<Button>();
        Button closeBtn = content.Find("closeBtn").GetComponent<Button>();
        Button gameBtn = content.Find("GameBtn").GetComponent<Button>();



        // Refilling stops PowerCd, since nothing is left to regenerate; UsePower restarts it
        // later. The bar width tweens to 150 over 1.5 s, and OnComplete redraws both views.
        fillPower += () =>
        {
            StopCoroutine("PowerCd");
            PlayerPrefs.SetInt("power", 100);
            curPower.gameObject.SetActive(true);
            targetPower.gameObject.SetActive(false);
            curFill.GetComponent<RectTransform>().DOSizeDelta(new Vector2(150, curFill.GetComponent<RectTransform>().sizeDelta.y), 1.5f).OnComplete(() =>
            {
                updateUi();
            }).OnUpdate(() =>
            {
                // This maps width 35..150 to 0..1. A width of 92.5 gives 0.5, shown as "50%" with
                // sprite 1.
                float f = (curFill.GetComponent<RectTransform>().sizeDelta.x - 35) / 115;
                if (f >= 0.2f && curFill.sprite != curPowerSprites[1])
                {
                    curFill.sprite = curPowerSprites[1];
                }
                if (f >= 0.8f && curFill.sprite != curPowerSprites[2])
                {
                    curFill.sprite = curPowerSprites[2];
                }
                curPowerCount.text = (int)(f * 100) + "%";
            }).SetEase(Ease.Linear);
        }; 
        updateUi += () =>
        {
            int power = PlayerPrefs.GetInt("power", 100);
            adBtn.gameObject.SetActive(false);
            closeBtn.gameObject.SetActive(false);
            gameBtn.gameObject.SetActive(false);
            if (power >= 100)
            {
                title.text = "电量充足";
                timeTrans.gameObject.SetActive(false);
                fullTrans.gameObject.SetActive(true);
                curPower.gameObject.SetActive(false);
                targetPower.gameObject.SetActive(true);
                gameBtn.gameObject.SetActive(true);
            }
            else
            {
                adBtn.gameObject.SetActive(true);
                closeBtn.gameObject.SetActive(true);
                title.text = "电量不足";
                timeTrans.gameObject.SetActive(true);
                fullTrans.gameObject.SetActive(false);
                // curTime is the remaining-seconds count that PowerCd keeps up to date.
                time.text = TimeManager.Instance.FormatTime(curTime, 3);
                curPower.gameObject.SetActive(true);
                // The inverse of the mapping in fillPower. Power 50 gives 0.5 * 115 + 35 = 92.5,
                // power 0 gives 35, and 100 would give 150.
                curFill.GetComponent<RectTransform>().sizeDelta = new Vector2(power * 1.0f / 100 * 115 + 35, curFill.GetComponent<RectTransform>().sizeDelta.y);
                curPowerCount.text = power + "%";
                // Power 14 or less uses sprite 0, 15 to 80 uses sprite 1, and above 80 uses sprite
                // 2.
                if (power <= powerPerLevel)
                {
                    curFill.sprite = curPowerSprites[0];
                }
                else if (power <= 80)
                    curFill.sprite = curPowerSprites[1];
                else
                    curFill.sprite = curPowerSprites[2];
            }
           

            // Listeners are rebuilt on every refresh so the handlers capture this refresh's power
            // value.
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                powerPop.gameObject.SetActive(false);
            });
            adBtn.onClick.RemoveAllListeners();
            adBtn.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                // This is the power captured when the listener was built, not a fresh PlayerPrefs
                // read.
                if (power >= 100)
                {
                    TipPop.GenerateTip("电量已满", 0.5f);
                    return;
                }
                // When the reward finishes, the captured power is set to 100 and fillPower refills
                // the bar.
                TTADManager.Instance.AdButtonClick(1, "充电", "-1");
                if (TTADManager.Instance.couldShow)
                {
                    TTADManager.Instance.AdShow(1, "充电", "-1");
                    TTADManager.Instance.AutoShowReward();
                    TTADManager.Instance.CheckRewardEvent();
                    TTADManager.Instance.RewardFinish += () =>
                    {
                        TTADManager.Instance.AdShowEnd(1, "充电", "", "success");
                        power = 100;
                        fillPower();
                    };
                    if (PlayerPrefs.GetInt("noAd", 1) == 2)
                        TTADManager.Instance.CheatRewardFinish();
                }
                else
                {
                    TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                }
            });
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                // Closing behaves exactly like the back button.
                backBtn.onClick.Invoke();
            });
            gameBtn.onClick.RemoveAllListeners();
            gameBtn.onClick.AddListener(() =>
            {
                // If the valentine popup is open, the level starts there; otherwise the main start
                // button is pressed. Either way the power popup closes afterwards.
                if (ValentineManager.Instance.valentinePop.gameObject.activeSelf)
                {
                    ValentineManager.Instance.EnterLevel();
                }
                else
                {
                    MainManager.Instance.GetMainTrans("startGame").GetComponent<Button>().onClick.Invoke();
                }
                backBtn.onClick.Invoke();
            });
            // Calls the private UpdateUi method, not this delegate, so the main indicator is
            // refreshed too.
            UpdateUi();
        };
    }
    public void UpdatePowerIe()
    {
        // Stopping first means at most one PowerCd runs.
        StopCoroutine("PowerCd");
        StartCoroutine("PowerCd");
    }
    public bool UsePower(int count)
    {
        int p = PlayerPrefs.GetInt("power", 100);
        // A spend larger than the current power fails and changes nothing: with 10 stored,
        // UsePower(14) returns false.
        if (count > p)
        {
            return false;
        }
        PlayerPrefs.SetInt("power", p - count);
        UpdateUi();
        // At 100, PowerCd has finished or was stopped by fillPower, so it is restarted. For
        // example, 100 minus 14 leaves 86, and refilling resumes.
        if (p >= 100)
        {
            UpdatePowerIe();
        }
        return true;
    }
    public void GetPower(int count)
    {
        int p = PlayerPrefs.GetInt("power", 100);
        // Clamped at 100: with 95 stored, GetPower(10) stores 100.
        if (p + count > 100)
        {
            PlayerPrefs.SetInt("power", 100);
        }
        else
        {
            PlayerPrefs.SetInt("power", p + count);
        }
        UpdateUi();
    }
    IEnumerator PowerCd()
    {
        // PowerCd can start before InitPowerPop has built the delegate, so it waits a frame at a
        // time until it exists.
        while (updateUi == null)
        {
            yield return null;
        }
        updateUi();
        int power = PlayerPrefs.GetInt("power", 100);
        // Only values above 100 end at once. At exactly 100 the loop still runs one one-second
        // tick before ending.
        if (power > 100)
        {
            yield break;
        }
        curTime = (100 - power) * 60;
        int time = 0;
        do
        {
            yield return new WaitForSeconds(1);
            time++;
            power = PlayerPrefs.GetInt("power", 100);
            // Power is read again every second, so spends and gains made elsewhere count. With
            // power 90 after 10 ticks, this gives 900 - 10 = 590 seconds left.
            curTime = (100 - power) * 60 - time;
            // Every 60 ticks add one point and reset the counter, until power reaches 100.
            if (time >= 60 && power < 100)
            {
                time = 0;
                power++;
                PlayerPrefs.SetInt("power", power);
            }
            updateUi();
        } while (power < 100);
    }
}
