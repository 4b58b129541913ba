/*
 * Runs a seven-day check-in popup. ShowPop starts CheckNewDay, which reads the time from a web
 * service. When the day of year has changed, it flags a new day in PlayerPrefs, and it opens the
 * popup once the player reaches level 4. OnOpenBtn draws the claimed, current and future slots
 * from the CheckInDay count. The current slot's button calls OnClaimBtn, which advances the count
 * and grants the reward.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CheckIn : MonoBehaviour
{
    public GameObject checkInPop;
    public GameObject[] gettedGOs;
    public Transform content;
    /// <summary>
    /// Coin amounts indexed by zero-based check-in day, one per slot.
    /// </summary>
    int[] rewards;

    static CheckIn instance;
    public static CheckIn Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        // The last CheckIn to run Awake becomes Instance.
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    public void ShowPop()
    {
        StartCoroutine(CheckNewDay());
    }

    void Init()
    {
        rewards = new int[] { 100, 100, 150, 200, 250, 300, 300 };
    }

    
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            // Pressing R sets the NewDay flag, which makes today's slot claimable on the next
            // open.
            PlayerPrefs.SetInt("NewDay", 1);
        }
    }

    public void OnOpenBtn()
    {
        // CheckInDay counts the claims so far and is also the index of today's slot; at 7 every
        // slot is claimed and the popup stays closed.
        int day = PlayerPrefs.GetInt("CheckInDay");
        if (day >= 7)
        {
            return;
        }
        checkInPop.SetActive(true);
        // From() grows content from scale 0 to its current scale, and SetUpdate(true) keeps the
        // tween running while the time scale is 0.
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack).SetUpdate(true);
        for (int i = 0; i < day; i++)
        {
            gettedGOs[i].SetActive(true);
            gettedGOs[i].transform.parent.Find("today").gameObject.SetActive(false);
        }
        // Runs only for index day. Listeners are cleared before one is added, so reopening the
        // popup does not stack claim calls.
        for (int i = day; i <= day; i++)
        {
            gettedGOs[i].SetActive(false);
            Transform today = gettedGOs[i].transform.parent.Find("today");
            if (PlayerPrefs.GetInt("NewDay") == 1)
            {
                today.gameObject.SetActive(true);
            }
            else
            {
                today.gameObject.SetActive(false);
            }
            Button button = today.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate () { OnClaimBtn(); });
        }
        for (int i = day + 1; i < 7; i++)
        {
            gettedGOs[i].SetActive(false);
            gettedGOs[i].transform.parent.Find("today").gameObject.SetActive(false);
        }
       
    }

    public void OnCloseBtn()
    {
        content.DOScale(0, 0.3f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(delegate () {
            checkInPop.SetActive(false);
            // Restores full scale so the next From() open tween grows back to 1.
            content.localScale = Vector3.one;
        });
    }

    public void OnClaimBtn()
    {
        SettingManager.Instance.ButtonClickHaptic();
        int day = PlayerPrefs.GetInt("CheckInDay");
        // The count advances and NewDay is cleared, so this slot cannot be claimed again until the
        // next new day.
        PlayerPrefs.SetInt("CheckInDay", day + 1);
        PlayerPrefs.SetInt("NewDay", 0);
        gettedGOs[day].SetActive(true);
        gettedGOs[day].transform.DOScale(0, 0.2f).From().SetUpdate(true);
        gettedGOs[day].transform.parent.Find("today").gameObject.SetActive(false);
        // day is zero-based, so 6 is the seventh claim and 1 is the second.
        if (day == 6)
        {
            checkInPop.SetActive(false);
            TouxiangManager.Instance.UnlockRandomTouxiang(gettedGOs[day].transform.position, false);
        }else if (day == 1)
        {
            checkInPop.SetActive(false);
            FriendsManager.Instance.SettleUnlockFriend("芝芝");
            MainManager.Instance.GetMainTrans("friends").GetComponent<Button>().onClick.Invoke();
        }
        else
        {
            checkInPop.SetActive(false);
            // For example, day 3 pays rewards[3] = 200 coins.
            int reward = rewards[day];
            FlyGold.Instance.GenerateGold(gettedGOs[day].transform, reward);
            MoneyManager.Instance.GetMoney(reward);
        }
    }

    IEnumerator CheckNewDay()
    {
        string USER_AGENT = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/55.0.2883.87 Safari/537.36";
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["User-Agent"] = USER_AGENT;
        WWW req = new WWW("http://www.hko.gov.hk/cgi-bin/gts/time5a.pr?a=2", null, headers);
        yield return req;
        if (req.error == null)
        {
            int lastDayOfYear = PlayerPrefs.GetInt("DayOfYear");
            // Takes ten characters after the first '=' as Unix seconds. Appending seven zeros
            // multiplies them by 10,000,000 to give ticks, so 60 seconds becomes 600000000 ticks.
            string longType = req.text.Split('=')[1].Substring(0, 10);
            // The epoch is converted to local time, so dt is local too.
            DateTime timeStamp = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            long lt = long.Parse(longType + "0000000");
            TimeSpan toNow = new TimeSpan(lt);
            DateTime dt = timeStamp.Add(toNow);
            // Any change in day of year counts as a new day, but the same day of year in a later
            // year does not.
            if ((dt.DayOfYear - lastDayOfYear) > 0 || (dt.DayOfYear - lastDayOfYear) < 0)
            {
                PlayerPrefs.SetInt("DayOfYear", dt.DayOfYear);
                PlayerPrefs.SetInt("NewDay", 1);
                PlayerPrefs.SetInt("FreePower", 1);
            }
            // Level defaults to 1, so the popup opens automatically only from level 4.
            if (PlayerPrefs.GetInt("level", 1) >= 4)
            {
                OnOpenBtn();
            }
        }
        else
        {
            // On an error, waits 5 real-time seconds and starts a fresh check, repeating until a
            // request succeeds.
            yield return new WaitForSecondsRealtime(5);
            StartCoroutine(CheckNewDay());
        }
    }
}
