/*
 * Runs the end-of-level settle screen: success, with a fill meter and a choice of reward panels,
 * or fail, with a gold and power penalty that an ad can reverse. Init must run first, because it
 * caches every UI transform that ShowSuccess, ShowFail and the panel methods use. On success, a
 * stored fill percent grows by a fixed step. It then shows either the unlock panel (meter full),
 * the spinning-pointer multiplier panel, or the plain claim button, which may bring up a friend
 * cell. Each exit path ends in GoNext (optional interstitial ad, then GoNext2) or Restart.
 * Progress is kept in PlayerPrefs keys that other managers also read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SettleManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for the singleton; it is assigned only in Awake, so Instance returns null
    /// before any SettleManager has woken, and the last one to wake wins.
    /// </summary>
    private static SettleManager instance;
    public static SettleManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// These references are all null until Init runs; every Show method dereferences them without
    /// checks.
    /// </summary>
    private Transform settleUi;
    private Transform successUi;
    private Transform failUi;
    private Button settingEnter;
    private Text goldText;

    /// <summary>
    /// Parts of the success panel: the meter image and its percent label, the friend cell, the
    /// three mutually exclusive bottom panels (normal, unlock, unlockFinish) plus the pointer
    /// panel, and the looping rotate glow shown when the meter fills.
    /// </summary>
    private Image touxiangFill;
    private Text touxiangFillText;
    private Transform friendCell;
    private Transform normalTrans;
    private Transform unlockTrans;
    private Transform unlockFinishTrans;
    private Transform pointerTrans;
    private Button normalBtn;
    private Text rewardText;
    private Transform rotate;

    /// <summary>
    /// Awake runs before any Start, so other components can reach Instance from their own Start;
    /// the UI lookup is left to Init.
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Looks up the settle hierarchy by name under the object called Canvas. A renamed or missing
    /// child makes Find return null, and the next GetComponent or Find call throws.
    /// </summary>
    public void Init()
    {
        settleUi = GameObject.Find("Canvas").transform.Find("Settle");
        successUi = settleUi.Find("Success");
        failUi = settleUi.Find("Fail");
        settingEnter = settleUi.Find("setting").GetComponent<Button>();
        goldText = settleUi.Find("gold").Find("count").GetComponent<Text>();

        touxiangFill = successUi.Find("touxiang").Find("fill").GetComponent<Image>();
        touxiangFillText = successUi.Find("touxiang").Find("fillText").GetComponent<Text>();
        friendCell = successUi.Find("friendCell");
        normalTrans = successUi.Find("normal");
        unlockTrans = successUi.Find("unlock");
        unlockFinishTrans = successUi.Find("unlockFinish");
        pointerTrans = successUi.Find("pointer");
        normalBtn = normalTrans.Find("claim").GetComponent<Button>();
        rewardText = normalTrans.Find("reward").Find("count").GetComponent<Text>();
        rotate = successUi.Find("touxiang").Find("rotate");

        // Clearing listeners first keeps repeated Init calls from stacking duplicate setting
        // handlers.
        settingEnter.onClick.RemoveAllListeners();
        settingEnter.onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                SettingManager.Instance.OpenSetting();
            }
        );
    }

    /// <summary>
    /// Entry point after a won level. It resets every sub-panel, then animates the meter from the
    /// stored percent to the new one. Which panel appears is decided both before the tween
    /// (pointer) and when it completes (unlock or normal).
    /// </summary>
    public void ShowSuccess(bool miniGame)
    {
        MainManager.Instance.couldReturnPower = false;
        // runCount is raised on every success or fail; GoNext resets it to 0 after an interstitial
        // finishes or errors.
        PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);
        SettingManager.Instance.ShowRate();

        settleUi.gameObject.SetActive(true);
        successUi.gameObject.SetActive(true);
        // From() makes the panel grow from scale 0 to its current scale, with an overshoot from
        // OutBack.
        successUi.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        normalTrans.gameObject.SetActive(true);
        failUi.gameObject.SetActive(false);
        unlockTrans.gameObject.SetActive(false);
        unlockFinishTrans.gameObject.SetActive(false);
        friendCell.gameObject.SetActive(false);
        pointerTrans.gameObject.SetActive(false);
        normalBtn.gameObject.SetActive(false);
        rotate.gameObject.SetActive(false);

        // Read before any panel is chosen. When a friend is pending and levelPassCount is already
        // at least 1, the pointer panel is skipped so the friend cell can appear on the normal
        // path.
        bool check = CheckHasFriend();

        goldText.text = Conversion.StringUnit(PlayerPrefs.GetInt("money", 0));

        int settleTouxiangIndex = GetSettleTouxiangIndex();

        // The stored index runs from 1 to 9, while levelSprites is zero-based, hence the minus
        // one.
        touxiangFill.sprite = TouxiangManager.Instance.levelSprites[settleTouxiangIndex - 1];
        rewardText.text = Conversion.StringUnit(GetReward(miniGame));
        float currentPercent = PlayerPrefs.GetFloat("settlePercent", 0f);
        // Example: a stored 0.72 plus the step of 0.18 gives 0.90, which is below 1, so the
        // pointer panel is shown. On the next win, 0.90 + 0.18 = 1.08 triggers the unlock path
        // instead.
        float nextPercent = currentPercent + GetFillPercent(miniGame);
        // The pointer panel is chosen up front, before the tween, so it is already visible while
        // the meter fills.
        if (nextPercent < 1 && !check)
        {
            ShowPointer(miniGame);
        }

        PlayerPrefs.SetInt("treasureFillCount", PlayerPrefs.GetInt("treasureFillCount", 0) + 1);

        touxiangFill.fillAmount = currentPercent;
        touxiangFillText.DOFade(1f, 0.5f);
        touxiangFillText.text = ((int)(currentPercent * 100)) + "%";
        // The fill tween starts after a 0.5 s delay, which lets the scale-in animation finish.
        // OnUpdate keeps the label in step with the live fillAmount, truncated to a whole percent.
        touxiangFill.DOFillAmount(nextPercent, 0.5f).OnUpdate(
            () =>
            {
                touxiangFillText.text = ((int)(touxiangFill.fillAmount * 100)) + "%";
            }
        ).OnComplete(
            () =>
            {
                // Fixes the label to the final target, because the last OnUpdate may stop short of
                // it.
                touxiangFillText.text = ((int)(nextPercent * 100)) + "%";
                touxiangFillText.DOFade(0f, 0.5f);
                // A full meter shows the spinning glow and the unlock panel and resets the stored
                // percent to 0, so any overflow above 1 is dropped.
                if (nextPercent >= 1f)
                {
                    rotate.gameObject.SetActive(true);
                    rotate.GetComponent<Image>().DOFade(0f, 0.5f).From();
                    // Turns by -30 degrees every 0.6 s. Incremental loops add each turn to the
                    // last, giving endless rotation; GoNext2, GoNextFriends and the unlock-finish
                    // claim kill it and zero the angle.
                    rotate.DORotate(new Vector3(0, 0, -30), 0.6f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
                    ShowUnlock();
                    PlayerPrefs.SetFloat("settlePercent", 0f);
                }
                else
                {
                    PlayerPrefs.SetFloat("settlePercent", nextPercent);
                    normalBtn.gameObject.SetActive(true);
                    FadeAllGos(normalBtn.transform);
                    // The friend cell is offered only on the normal path of a regular level, never
                    // after a mini game.
                    if (!miniGame)
                    {
                        ShowFriend();
                    }
                }
            }
        ).SetDelay(0.5f);

        // Hooked every time, even when the normal panel ends up hidden behind the pointer panel;
        // RemoveAllListeners keeps the handler single.
        normalBtn.onClick.RemoveAllListeners();
        normalBtn.onClick.AddListener(
            () =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                GoNext();
            }
        );
    }

    /// <summary>
    /// Replaces the normal and pointer panels with the unlock choice. Watching an ad unlocks the
    /// current meter reward; going back skips it. Both advance settleTouxiangIndex so the next fill
    /// targets another slot.
    /// </summary>
    void ShowUnlock()
    {
        normalTrans.gameObject.SetActive(false);
        pointerTrans.gameObject.SetActive(false);
        unlockTrans.gameObject.SetActive(true);
        FadeAllGos(unlockTrans);
        Button claimBtn = unlockTrans.Find("claim").GetComponent<Button>();
        Button backBtn = unlockTrans.Find("back").GetComponent<Button>();

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                TTADManager.Instance.AdButtonClick(1, "解锁关卡头像", "-1");
                if (TTADManager.Instance.couldShow)
                {
                    TTADManager.Instance.AdShow(1, "解锁关卡头像", "-1");
                    TTADManager.Instance.AutoShowReward();
                    TTADManager.Instance.CheckRewardEvent();
                    // The handler is attached after AdShow, and each click adds another subscriber
                    // to RewardFinish.
                    TTADManager.Instance.RewardFinish += ()=>
                    {
                        TTADManager.Instance.AdShowEnd(1, "解锁关卡头像", "", "success");
                        // The next index is taken from the current one before UnlockLevelTouxiang
                        // runs, so the unlock applies to the slot the meter just showed.
                        int nextIndex = GetSettleTouxiangIndex() + 1;
                        TouxiangManager.Instance.UnlockLevelTouxiang(GetSettleTouxiangIndex());
                        ShowUnlockFinish();
                        // Wraps 9 back to 1. GetSettleTouxiangIndex later skips any slot already
                        // unlocked.
                        if (nextIndex > 9) { nextIndex = 1; }
                        PlayerPrefs.SetInt("settleTouxiangIndex", nextIndex);
                    };
                    // When the stored noAd value is 2, CheatRewardFinish is called; this happens
                    // after the += above, so the handler is already attached.
                    if (PlayerPrefs.GetInt("noAd", 1) == 2)
                    {
                        TTADManager.Instance.CheatRewardFinish();
                    }
                }
                else
                {
                    TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                }
            }
        );
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                // Declining still moves to the next slot. Example: index 9 becomes 10, which wraps
                // to 1.
                int nextIndex = GetSettleTouxiangIndex() + 1;
                if (nextIndex > 9) { nextIndex = 1; }
                PlayerPrefs.SetInt("settleTouxiangIndex", nextIndex);
                GoNext();
            }
        );
    }

    /// <summary>
    /// Swaps the unlock panel for the confirmation panel and gives the meter image a small punch
    /// rotation.
    /// </summary>
    void ShowUnlockFinish()
    {
        unlockTrans.gameObject.SetActive(false);
        unlockFinishTrans.gameObject.SetActive(true);
        touxiangFill.transform.DOPunchRotation(Vector3.one * 0.1f, 0.5f, 4, 0.1f);
        FadeAllGos(unlockFinishTrans);
        Button claimBtn = unlockFinishTrans.Find("claim").GetComponent<Button>();

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                GoNext();
                // Stops tweens on the meter and zeroes its angle, so the punch rotation does not
                // leave it tilted on the next settle.
                touxiangFill.DOKill();
                touxiangFill.transform.localEulerAngles = Vector3.zero;
            }
        );
    }

    /// <summary>
    /// Pure check with no side effects. It is true only when a level friend name exists and
    /// levelPassCount has already reached 1, the same condition under which ShowFriend actually
    /// shows the cell.
    /// </summary>
    bool CheckHasFriend()
    {
        if (FriendsManager.Instance.GetLevelFriends() == "") { return false; }
        if (PlayerPrefs.GetInt("levelPassCount", 0) < 1) { return false; }
        return true;
    }

    /// <summary>
    /// Shows the friend cell on every second eligible call. While levelPassCount is 0, the call
    /// only bumps it to 1 and returns; the next call resets it to 0 and shows the cell.
    /// </summary>
    void ShowFriend()
    {
        string fName = FriendsManager.Instance.GetLevelFriends();
        if (fName == "") { return; }
        int friendPassCount = PlayerPrefs.GetInt("levelPassCount", 0);
        if (friendPassCount < 1)
        {
            PlayerPrefs.SetInt("levelPassCount", friendPassCount + 1);
            return;
        }
        PlayerPrefs.SetInt("levelPassCount", 0);

        friendCell.gameObject.SetActive(true);
        friendCell.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        // The avatar sprite and label both come from the name returned by GetLevelFriends.
        friendCell.Find("touxiang").GetComponent<Image>().sprite = TouxiangManager.Instance.GetTouxiangSprite(fName);
        friendCell.Find("name").GetComponent<Text>().text = fName;

        friendCell.Find("btn").Find("unlock").GetComponent<Button>().onClick.RemoveAllListeners();
        friendCell.Find("btn").Find("unlock").GetComponent<Button>().onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                TTADManager.Instance.AdButtonClick(1, "关卡特殊好友", "-1");
                if (TTADManager.Instance.couldShow)
                {
                    TTADManager.Instance.AdShow(1, "关卡特殊好友", "-1");
                    TTADManager.Instance.AutoShowReward();
                    TTADManager.Instance.CheckRewardEvent();
                    TTADManager.Instance.RewardFinish += () =>
                    {
                        TTADManager.Instance.AdShowEnd(1, "关卡特殊好友", "-1", "success");
                        // GoNextFriends advances progress without returning to the main screen;
                        // StartGame_Friends then opens the chat with this friend.
                        GoNextFriends();
                        ChatManager.Instance.StartGame_Friends(fName);
                        // Friends whose unlock way matches this string get a running order number:
                        // unlockIndex_<name> takes the current levelFriendsUnlockIndex (default
                        // 1), and the counter then increases by one.
                        if (FriendsManager.Instance.CheckUnlockWay(fName) == "特殊解锁")
                        {
                            FriendsManager.Instance.SettleUnlockFriend(fName);
                            int index = PlayerPrefs.GetInt("levelFriendsUnlockIndex", 1);
                            PlayerPrefs.SetInt("unlockIndex_" + fName, index);
                            PlayerPrefs.SetInt("levelFriendsUnlockIndex", index + 1);
                        }
                        else
                        {
                            FriendsManager.Instance.UnlockFriends(fName);
                        }
                    };
                    if (PlayerPrefs.GetInt("noAd", 1) == 2)
                    {
                        TTADManager.Instance.CheatRewardFinish();
                    }
                }
                else
                {
                    TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                }
            }
        );
    }

    /// <summary>
    /// Shows the multiplier panel: a needle sweeps between -40 and 40 degrees, and clicking the ad
    /// button freezes it. The frozen angle picks a multiplier for the base reward. Back skips the
    /// ad and goes straight to GoNext.
    /// </summary>
    void ShowPointer(bool miniGame)
    {
        normalTrans.gameObject.SetActive(false);
        pointerTrans.gameObject.SetActive(true);
        FadeAllGos(pointerTrans);

        // Coroutines started by name can be stopped by name. Stopping first ensures that only one
        // sweep loop runs when this panel is shown again.
        StopCoroutine("PointerAnima");
        StartCoroutine("PointerAnima");

        var claimBtn = pointerTrans.Find("claim").GetComponent<Button>();
        var backBtn = pointerTrans.Find("back").GetComponent<Button>();
        var adBtn = pointerTrans.Find("ad").GetComponent<Button>();
        var pointBg = pointerTrans.Find("pointBg");
        var countText = pointerTrans.Find("reward").Find("count").GetComponent<Text>();
        adBtn.gameObject.SetActive(true);
        claimBtn.gameObject.SetActive(false);
        backBtn.gameObject.SetActive(true);
        pointBg.gameObject.SetActive(true);

        adBtn.onClick.RemoveAllListeners();

        // The scale is reset before the yoyo pulse starts, so a previous pulse cannot leave the
        // button enlarged.
        adBtn.transform.localScale = Vector3.one;
        adBtn.transform.DOScale(1.1f, 0.7f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        
        adBtn.onClick.AddListener(
            () => {
                SettingManager.Instance.ButtonClickHaptic();
                TTADManager.Instance.AdButtonClick(1, "多倍结算", "-1");
                if (TTADManager.Instance.couldShow)
                {
                    // The needle is frozen and the rate read at click time, before the ad plays,
                    // so the multiplier reflects where the player stopped it.
                    StopCoroutine("PointerAnima");
                    pointerTrans.Find("pointBg").Find("point").DOPause();
                    int rate = GetPointRate();
                    adBtn.transform.DOKill();
                    adBtn.transform.localScale = Vector3.one;
                    TTADManager.Instance.AdShow(1, "多倍结算", "-1");
                    TTADManager.Instance.AutoShowReward();
                    TTADManager.Instance.CheckRewardEvent();
                    TTADManager.Instance.RewardFinish += () =>
                    {
                        TTADManager.Instance.AdShowEnd(1, "多倍结算", "", "success");
                        adBtn.gameObject.SetActive(false);
                        backBtn.gameObject.SetActive(false);
                        pointBg.gameObject.SetActive(false);
                        claimBtn.gameObject.SetActive(true);
                        // Example: rate 4 gives 10 × 4 = 40. Only 40 - 10 = 30 is credited here,
                        // because the claim path through GoNext2 credits the base 10, bringing the
                        // total to 40.
                        int getReward = GetReward(miniGame) * rate;
                        countText.text = Conversion.StringUnit(getReward);
                        MoneyManager.Instance.GetMoney(getReward - 10);
                        FlyGold.Instance.GenerateGold(pointBg, getReward);
                        claimBtn.onClick.RemoveAllListeners();
                        claimBtn.onClick.AddListener(
                            () => {
                                SettingManager.Instance.ButtonClickHaptic();
                                GoNext();
                            }
                        );
                    };
                    if (PlayerPrefs.GetInt("noAd", 1) == 2)
                    {
                        TTADManager.Instance.CheatRewardFinish();
                    }
                }
                else
                {
                    TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                }
            }
        );
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(
                () => {
                    SettingManager.Instance.ButtonClickHaptic();
                    GoNext();
                }
            );
    }

    /// <summary>
    /// Endless coroutine that drives the needle: one second to +40 degrees, one second back to -40.
    /// Each tween updates the ad button label with a value between 20 and 50.
    /// </summary>
    IEnumerator PointerAnima()
    {
        Transform point = pointerTrans.Find("pointBg").Find("point");
        Text countText = pointerTrans.Find("ad").Find("count").GetComponent<Text>();
        point.DOKill();
        // Existing tweens are killed and the needle is set to its start angle, so each run starts
        // from a known position.
        point.localEulerAngles = new Vector3(0, 0, -40);
        while (true)
        {
            point.DOLocalRotate(new Vector3(0, 0, 40), 1f).SetEase(Ease.Linear).OnUpdate(
                () =>
                {
                    // Euler z reads 0 to 360, so angles above 180 are folded to their distance
                    // from 0. Example: 340 becomes 20, and the label shows (2 + 20/40 × 3) × 10 =
                    // 35.
                    float angle = Mathf.Abs(point.localEulerAngles.z);
                    if (angle > 180) { angle = Mathf.Abs(angle - 360); }
                    countText.text = ((2f + (40 - angle) / 40 * 3f) * 10).ToString("0");
                }
                );
            // Waits for the 1 s tween to end before starting the return sweep.
            yield return new WaitForSeconds(1f);
            point.DOLocalRotate(new Vector3(0, 0, -40), 1f).SetEase(Ease.Linear).OnUpdate(
                () =>
                {
                    float angle = Mathf.Abs(point.localEulerAngles.z);
                    if (angle > 180) { angle = Mathf.Abs(angle - 360); }
                    countText.text = ((2f + (40 - angle) / 40 * 3f) * 10).ToString("0");
                }
                );
            yield return new WaitForSeconds(1f);
        }

    }

    /// <summary>
    /// Maps the needle's fold-to-zero distance to a stepped multiplier: below 8 gives 5, below 16
    /// gives 4, below 27 gives 3, otherwise 2. Example: z = 350 folds to 10, so the rate is 4.
    /// </summary>
    int GetPointRate()
    {
        float z = Mathf.Abs(pointerTrans.Find("pointBg").Find("point").localEulerAngles.z);
        if (z > 180)
        {
            z = Mathf.Abs(z - 360);
        }

        if (z < 8)
        {
            return 5;
        }
        if (z < 16)
        {
            return 4;
        }
        if (z < 27)
        {
            return 3;
        }
        return 2;
    }

    /// <summary>
    /// Entry point after a lost level. It shows the gold and power penalty. If the player has
    /// enough gold, 20 is deducted immediately. An ad can cancel the loss, and backBtn2, shown
    /// after the ad, restarts and refunds the gold.
    /// </summary>
    public void ShowFail(bool miniGame)
    {
        MainManager.Instance.couldReturnPower = false;
        PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);

        settleUi.gameObject.SetActive(true);
        successUi.gameObject.SetActive(false);
        failUi.gameObject.SetActive(true);
        failUi.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        goldText.text = Conversion.StringUnit(PlayerPrefs.GetInt("money", 0));

        var claimBtn = failUi.Find("claim").GetComponent<Button>();
        var backBtn = failUi.Find("back").GetComponent<Button>();
        var backBtn2 = failUi.Find("back2").GetComponent<Button>();
        Transform moneyEnoughTrans = claimBtn.transform.Find("avoid");
        Transform moneyNotEnoughTrans = claimBtn.transform.Find("money");
        var sign = failUi.Find("reward").Find("-").GetComponent<Text>();
        var count = failUi.Find("reward").Find("count").GetComponent<Text>();
        var signPower = failUi.Find("reward2").Find("-").GetComponent<Text>();
        var countPower = failUi.Find("reward2").Find("count").GetComponent<Text>();
        // The gold penalty is fixed at 20; the power figure comes from PowerManager.powerPerLevel
        // and is displayed as a percent.
        int deduct = 20;
        int deductPower = PowerManager.powerPerLevel;
        sign.text = "-";
        count.text = deduct.ToString();
        signPower.text = "-";
        countPower.text = deductPower + "%";

        // Decided once, before the deduction below, and captured by the ad and backBtn2 handlers.
        // Example: 15 gold means nothing is taken, the "money" child is shown, and the ad grants
        // 100.
        bool moneyEnough = PlayerPrefs.GetInt("money", 0) >= deduct;
        moneyEnoughTrans.gameObject.SetActive(moneyEnough);
        moneyNotEnoughTrans.gameObject.SetActive(!moneyEnough);
        claimBtn.gameObject.SetActive(true);
        backBtn.gameObject.SetActive(true);
        backBtn2.gameObject.SetActive(false);


        claimBtn.transform.localScale = Vector3.one;
        claimBtn.transform.DOScale(1.1f, 0.7f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(
        () =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            TTADManager.Instance.AdButtonClick(1, "直接通关", "-1");
            if (TTADManager.Instance.couldShow)
            {
                TTADManager.Instance.AdShow(1, "直接通关", "-1");
                TTADManager.Instance.AutoShowReward();
                TTADManager.Instance.CheckRewardEvent();
                TTADManager.Instance.RewardFinish += () =>
                {
                    TTADManager.Instance.AdShowEnd(1, "直接通关", "", "success");
                    // With enough gold, the display shows 0 lost; the real refund happens only
                    // when backBtn2 is pressed.
                    if (moneyEnough)
                    {
                        count.text = "0";
                    }
                    else
                    {
                        MoneyManager.Instance.GetMoney(100);
                        goldText.text = Conversion.StringUnit(PlayerPrefs.GetInt("money", 0));
                        count.text = "100";
                        sign.text = "+";
                    }
                    // Grants the level's power back, and the signs flip from - to + to show the
                    // gain.
                    PowerManager.Instance.GetPower(PowerManager.powerPerLevel);
                    countPower.text = deductPower + "%";
                    signPower.text = "+";

                    claimBtn.transform.DOKill();
                    claimBtn.transform.localScale = Vector3.one;
                    claimBtn.gameObject.SetActive(false);
                    backBtn.gameObject.SetActive(false);
                    backBtn2.gameObject.SetActive(true);
                };
                if (PlayerPrefs.GetInt("noAd", 1) == 2)
                {
                    TTADManager.Instance.CheatRewardFinish();
                }
            }
            else
            {
                TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
            }
        }
        );
        // The deduction is written straight to PlayerPrefs after the handlers are attached,
        // without going through MoneyManager.
        if (moneyEnough)
        {
            PlayerPrefs.SetInt("money", PlayerPrefs.GetInt("money", 0) - deduct);
        }

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(
        () =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            // Before retrying a mini game, miniIndex<level> is set to 1.
            if (miniGame)
            {
                int level = PlayerPrefs.GetInt("level", 1);
                PlayerPrefs.SetInt("miniIndex" + level, 1);
            }
            Restart(miniGame);
        }
        );

        backBtn2.onClick.RemoveAllListeners();
        backBtn2.onClick.AddListener(
        () =>
        {
            // Reuses the back handler (restart) and then returns the 20 gold taken earlier, only
            // if it was actually deducted.
            backBtn.onClick.Invoke();
            if (moneyEnough)
            {
                MoneyManager.Instance.GetMoney(deduct);
            }
        }
        );




    }

    /// <summary>
    /// Fixed base reward of 10, whatever miniGame is.
    /// </summary>
    int GetReward(bool miniGame)
    {
        return 10;
    }

    /// <summary>
    /// Fixed meter step of 0.18 per win, so a meter starting at 0 fills on the sixth win (6 × 0.18
    /// = 1.08).
    /// </summary>
    float GetFillPercent(bool miniGame)
    {
        return 0.18f;
    }


    /// <summary>
    /// Route out of the success screen. When FullAdTime allows it, an interstitial plays first, and
    /// both its finish and error handlers continue into GoNext2, start the cooldown and clear
    /// runCount. Otherwise GoNext2 runs at once.
    /// </summary>
    void GoNext()
    {
        if (FullAdTime.Instance.CouldShow())
        {
            TTADManager.Instance.AdShow(2, "结算插屏", "-1");
            TTADManager.Instance.AutoShowFull();
            TTADManager.Instance.CheckFullEvent();
            TTADManager.Instance.FullFinish += () =>
            {
                GoNext2();
                TTADManager.Instance.AdShowEnd(2, "结算插屏", "-1", "成功");
                FullAdTime.Instance.StartCd();
                PlayerPrefs.SetInt("runCount", 0);
            };
            TTADManager.Instance.FullError += () =>
            {
                GoNext2();
                TTADManager.Instance.AdShowEnd(2, "结算插屏", "-1", "失败");
                FullAdTime.Instance.StartCd();
                PlayerPrefs.SetInt("runCount", 0);
            };
        }
        else
        {
            GoNext2();
        }
    }

    /// <summary>
    /// Advances progress by chat type. On main levels a mini game may come first; otherwise the
    /// level number goes up, the base reward is paid, and the main screen is restored behind a mask
    /// with one-time guides and check-in popups. Valentine levels advance their own counter. Any
    /// other chat type does nothing.
    /// </summary>
    void GoNext2()
    {
        if (ChatManager.Instance.chatType == "mainLevel")
        {
            // When PlayMini() returns true, the level number is not changed here; the UI is
            // hidden, the chat cleared and the base reward paid.
            if (MiniManager.Instance.PlayMini())
            {
                ChatManager.Instance.ClearChat();
                settleUi.gameObject.SetActive(false);
                MoneyManager.Instance.GetMoney(GetReward(true));
                rotate.DOKill();
                rotate.localEulerAngles = Vector3.zero;

            }
            else
            {
                int nextLevel = PlayerPrefs.GetInt("level", 1);
                // The level is raised only while it is at or below the level count, so it stops at
                // count + 1.
                if (nextLevel <= MainManager.Instance.GetLevelCount())
                {
                    PlayerPrefs.SetInt("level", nextLevel + 1);
                }
                settleUi.gameObject.SetActive(false);
                MoneyManager.Instance.GetMoney(GetReward(false));
                MainManager.Instance.InitUi();
                ChatManager.Instance.ReInit();
                MainManager.Instance.ShowMask(() =>
                {
                    MainManager.Instance.ShowMain();

                    // These checks read the already-advanced level. Example: finishing level 1
                    // makes level 2 and shows the friends guide once, guarded by FriendsGuide1.
                    if (PlayerPrefs.GetInt("FriendsGuide1", 0) == 0 && PlayerPrefs.GetInt("level", 1) == 2)
                    {
                        PlayerPrefs.SetInt("FriendsGuide1", 1);
                        GuideManager.Instance.ShowGuide(MainManager.Instance.GetMainTrans("friends").Find("guideArea").GetComponent<RectTransform>(), "");
                    }
                    if (PlayerPrefs.GetInt("TouxiangGuide1", 0) == 0 && PlayerPrefs.GetInt("level", 1) == 3)
                    {
                        PlayerPrefs.SetInt("TouxiangGuide1", 1);
                        GuideManager.Instance.ShowGuide(MainManager.Instance.GetMainTrans("touxiang").Find("guideArea").GetComponent<RectTransform>(), "");
                    }
                    if (PlayerPrefs.GetInt("level", 1) == 4)
                    {
                        CheckIn.Instance.ShowPop();
                    }
                    // After level 4, the check-in popup shows whenever NewDay is 1; at exactly
                    // level 4, it shows regardless.
                    if (PlayerPrefs.GetInt("NewDay", 1) == 1 && PlayerPrefs.GetInt("level", 1) > 4)
                    {
                        CheckIn.Instance.ShowPop();
                    }

                    TreasureManager.Instance.UpdateUi();
                    FriendsManager.Instance.UpdateLevelFriendIndexTip();
                });
                rotate.DOKill();
                rotate.localEulerAngles = Vector3.zero;

            }
        }
        else if (ChatManager.Instance.chatType == "valentineLevel")
        {
            int valentineLevel = PlayerPrefs.GetInt("valentineLevel", 1);
            if (valentineLevel <= MainManager.Instance.GetValentineLevelCount())
            {
                PlayerPrefs.SetInt("valentineLevel", valentineLevel + 1);
            }
            // Uses the value read before the increment. Example: finishing valentine level 12
            // reads 12 and unlocks the avatar.
            if (valentineLevel >= 12)
            {
                ValentineManager.Instance.UnlockTouxiang();
            }
            settleUi.gameObject.SetActive(false);
            MoneyManager.Instance.GetMoney(GetReward(false));
            ValentineManager.Instance.UpdateUi();
            ChatManager.Instance.ReInit();

            MainManager.Instance.ShowMask(() =>
            {
                MainManager.Instance.ShowMain();
                TreasureManager.Instance.UpdateUi();
            });
        }

    }

    /// <summary>
    /// Variant of GoNext2 used after a friend ad reward. It advances the level and pays the base
    /// reward, but does not show the main screen or a mask, because a friend chat starts right
    /// after.
    /// </summary>
    void GoNextFriends()
    {
        if (ChatManager.Instance.chatType == "mainLevel")
        {
            // On main levels, the level is advanced only when CheckMini() returns false.
            if (!MiniManager.Instance.CheckMini())
            {
                int nextLevel = PlayerPrefs.GetInt("level", 1);
                if (nextLevel <= MainManager.Instance.GetLevelCount())
                {
                    PlayerPrefs.SetInt("level", nextLevel + 1);
                }
            }

            settleUi.gameObject.SetActive(false);
            MoneyManager.Instance.GetMoney(GetReward(false));
            MainManager.Instance.InitUi();
            ChatManager.Instance.ReInit();
            rotate.DOKill();
            rotate.localEulerAngles = Vector3.zero;
        }
        else if (ChatManager.Instance.chatType == "valentineLevel")
        {
            int valentineLevel = PlayerPrefs.GetInt("valentineLevel", 1);
            if (valentineLevel <= MainManager.Instance.GetValentineLevelCount())
            {
                PlayerPrefs.SetInt("valentineLevel", valentineLevel + 1);
            }
            if (valentineLevel >= 12)
            {
                ValentineManager.Instance.UnlockTouxiang();
            }
            settleUi.gameObject.SetActive(false);
            MoneyManager.Instance.GetMoney(GetReward(false));
            ValentineManager.Instance.UpdateUi();
            ChatManager.Instance.ReInit();
        }
    }

    /// <summary>
    /// Hides the settle UI and replays the same content: the mini game again, or the current chat
    /// level after ReInit, picked by chat type.
    /// </summary>
    void Restart(bool miniGame)
    {
        settleUi.gameObject.SetActive(false);

        if (miniGame)
        {
            MiniManager.Instance.PlayMini();
        }
        else
        {
            ChatManager.Instance.ReInit();
            if (ChatManager.Instance.chatType == "mainLevel")
            {
                ChatManager.Instance.StartGame();
            }
            else if (ChatManager.Instance.chatType == "valentineLevel")
            {
                ChatManager.Instance.StartGameValentine();
            }
        }
    }

    /// <summary>
    /// From() makes every Image and Text under the parent, the parent included, start fully
    /// transparent and fade back to its current alpha over 0.5 s. Inactive children are not
    /// returned by GetComponentsInChildren and are skipped.
    /// </summary>
    void FadeAllGos(Transform parent)
    {
        Image[] imageList = parent.GetComponentsInChildren<Image>();
        Text[] textList = parent.GetComponentsInChildren<Text>();
        foreach (var item in imageList)
        {
            item.DOFade(0f, 0.5f).From();
        }
        foreach (var item in textList)
        {
            item.DOFade(0f, 0.5f).From();
        }
    }

    /// <summary>
    /// Returns the stored slot (1 to 9), or the next one not yet unlocked, stepping forward and
    /// wrapping 9 to 1. The stored key is not updated.
    /// </summary>
    int GetSettleTouxiangIndex()
    {
        int settleTouxiangIndex = PlayerPrefs.GetInt("settleTouxiangIndex", 1);
        // The flag key is built as "unlockTouxiang3_" followed by the index, e.g.
        // unlockTouxiang3_5.
        bool check = PlayerPrefs.GetInt("unlockTouxiang" + 3 + "_" + settleTouxiangIndex, 0) == 1;
        int deadCount = 0;
        while (check)
        {
            settleTouxiangIndex++;
            if (settleTouxiangIndex > 9)
            {
                settleTouxiangIndex = 1;
            }
            check = PlayerPrefs.GetInt("unlockTouxiang" + 3 + "_" + settleTouxiangIndex, 0) == 1;
            deadCount++;
            // Ends the loop if every slot is unlocked. Example: starting at 1 with all nine set,
            // the tenth step makes deadCount 10 and 1 is returned.
            if (deadCount > 9)
            {
                return 1;
            }
        }

        return settleTouxiangIndex;
    }
}
