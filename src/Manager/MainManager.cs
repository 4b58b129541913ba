/*
 * Starts the main screen. Start first calls Init on the other managers, then wires the Main
 * buttons so each click plays the button haptic before its action, and finally fills in the level
 * label, gold and map, updates the music and lets CheckIn show its pop. Other managers use its
 * helpers to find children of Canvas/Main, to show or hide Main, to fade through the black mask
 * and to read level counts from ExcelReader. couldReturnPower is set to true whenever a level
 * start has spent power.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 主界面 MainManager：游戏入口
/// </summary>
public class MainManager : MonoBehaviour
{
    private static MainManager instance;
    public static MainManager Instance { get { return instance; } }

    [HideInInspector]
    public bool couldReturnPower;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // This runs in Start rather than Awake because Unity calls every Awake in the loaded scene
        // before any Start, so each Instance used here is already set.
        SettingManager.Instance.Init();
        TouxiangManager.Instance.Init();
        FriendsManager.Instance.Init();
        PowerManager.Instance.Init();
        TreasureManager.Instance.Init();
        MiniManager.Instance.Init();
        ChatManager.Instance.Init();
        SettleManager.Instance.Init();
        ValentineManager.Instance.Init();

        AddClick(GetMainTrans("startGame"), () =>
        {
            // If the power cannot be paid, the power pop opens and no level starts.
            if (!PowerManager.Instance.UsePower(PowerManager.powerPerLevel))
            {
                PowerManager.Instance.OpenPowerPop();
                return;
            }
            couldReturnPower = true;
            // The mini game takes precedence; a normal chat level starts only when EnterMini
            // returns false.
            if (!MiniManager.Instance.EnterMini())
            {
                ChatManager.Instance.StartGame();
            }
        });
        AddClick(GetMainTrans("friends"), FriendsManager.Instance.OpenFriends);
        AddClick(GetMainTrans("touxiang"), TouxiangManager.Instance.OpenTouxiang);
        AddClick(GetMainTrans("setting"), SettingManager.Instance.OpenSetting);
        AddClick(GetMainTrans("checkIn"), CheckIn.Instance.OnOpenBtn);
        // The close button lives under checkInPop, not under Main, so it is found there directly.
        AddClick(CheckIn.Instance.checkInPop.transform.Find("close"), CheckIn.Instance.OnCloseBtn);

        InitUi();
        AudioManager.Instance.UpdateBgm();
        CheckIn.Instance.ShowPop();
    }

    private void AddClick(Transform trans, UnityAction action)
    {
        Button button = trans.GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            action();
        });
    }

    public Transform GetMainTrans(string name)
    {
        return GameObject.Find("Canvas").transform.Find("Main").Find(name);
    }

    public Transform GetPointChild(int index)
    {
        // Map points are named from 1, so index 0 finds child "1".
        return GetMainTrans("map").Find((index + 1).ToString());
    }

    public void HideMain()
    {
        GameObject.Find("Canvas").transform.Find("Main").gameObject.SetActive(false);
    }

    public void ShowMain()
    {
        GameObject.Find("Canvas").transform.Find("Main").gameObject.SetActive(true);
    }

    public void ShowMask(System.Action action)
    {
        Image mask = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        mask.gameObject.SetActive(true);
        mask.color = new Color(0, 0, 0, 0);
        // Fades to black over 0.5 s and runs the action only once the screen is fully covered,
        // then fades back over 0.5 s and hides the mask, so the screen switch happens out of
        // sight.
        mask.DOFade(1, 0.5f).OnComplete(() =>
        {
            action();
            mask.DOFade(0, 0.5f).OnComplete(() =>
            {
                mask.gameObject.SetActive(false);
            });
        });
    }

    public void InitUi()
    {
        int level = PlayerPrefs.GetInt("level", 1);
        GetMainTrans("level").GetComponent<Text>().text = "第" + level + "关";
        MoneyManager.Instance.UpdateMoney();

        for (int i = 0; i < GetLevelCount(); i++)
        {
            // pointLevel is declared inside the loop, so each click handler keeps its own level;
            // capturing i would give every point the value i has after the loop.
            int pointLevel = i + 1;
            Button point = GetPointChild(i).GetComponent<Button>();
            // Only levels already beaten can be replayed: at level 3, points 1 and 2 are active.
            point.interactable = pointLevel < level;
            point.onClick.RemoveAllListeners();
            point.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                ChatManager.Instance.StartGame_Restart(pointLevel);
            });
        }

        // Integer division groups the levels into friend pages: levels 1 to 10 give page 1, levels
        // 11 to 21 give page 2 and level 22 gives page 3. The tip shows when that page equals
        // levelFriendPage.
        FriendsManager.Instance.ShowLevelFriendIndexTip(level / 11 + 1 == FriendsManager.Instance.levelFriendPage, false);
    }

    public int GetLevelCount()
    {
        return ExcelReader.Instance.levelContent.Length;
    }

    public int GetValentineLevelCount()
    {
        return ExcelReader.Instance.levelContentValentine.Length;
    }
}
