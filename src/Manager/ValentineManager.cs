/*
 * Runs the Valentine event pop. Init finds the pop and wires the Main entry button, the close and
 * start buttons, and one map button per Valentine level. UpdateUi refreshes the level text, the
 * buttons and the drawn path from the saved "valentineLevel", which reads as 1 when missing.
 * Starting a level spends power under the same rule as the main start button.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 情人节活动 ValentineManager
/// </summary>
public class ValentineManager : MonoBehaviour
{
    private static ValentineManager instance;
    public static ValentineManager Instance { get { return instance; } }

    [HideInInspector]
    public Transform valentinePop;

    private void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        valentinePop = GameObject.Find("Canvas").transform.Find("valentinePop");
        Button enterBtn = MainManager.Instance.GetMainTrans("valentine").GetComponent<Button>();
        Button closeBtn = valentinePop.Find("close").GetComponent<Button>();
        Button startBtn = valentinePop.Find("start").GetComponent<Button>();

        enterBtn.onClick.RemoveAllListeners();
        enterBtn.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            valentinePop.gameObject.SetActive(true);
            // The UI is refreshed each time the pop opens, so it reflects progress made since the
            // last visit.
            UpdateUi();
            TTADManager.Instance.EnterValentineMap("success");
        });
        closeBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            valentinePop.gameObject.SetActive(false);
        });
        startBtn.onClick.RemoveAllListeners();
        startBtn.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            EnterLevel();
        });

        // Map buttons are named 1 to the level count, and level is copied per iteration so each
        // button replays its own level.
        for (int i = 1; i <= MainManager.Instance.GetValentineLevelCount(); i++)
        {
            int level = i;
            Button point = valentinePop.Find("map").Find(i.ToString()).GetComponent<Button>();
            point.onClick.RemoveAllListeners();
            point.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                valentinePop.gameObject.SetActive(false);
                ChatManager.Instance.ValentineGame_Restart(level);
            });
        }
    }

    public void UpdateUi()
    {
        int level = PlayerPrefs.GetInt("valentineLevel", 1);
        int levelCount = MainManager.Instance.GetValentineLevelCount();
        valentinePop.Find("level").GetComponent<Text>().text = "第" + level + "关";
        // Start stays enabled while a level is left to play: with 5 levels, a saved level of 6
        // means all are done and start turns off. Map buttons unlock only for beaten levels, where
        // i < level.
        valentinePop.Find("start").GetComponent<Button>().interactable = level <= levelCount;
        for (int i = 1; i <= levelCount; i++)
        {
            valentinePop.Find("map").Find(i.ToString()).GetComponent<Button>().interactable = i < level;
        }
        // The path is drawn up to the current level.
        CalculatePathValentine.Instance.DrawLine(level);
    }

    public void EnterLevel()
    {
        if (!PowerManager.Instance.UsePower(PowerManager.powerPerLevel))
        {
            PowerManager.Instance.OpenPowerPop();
            return;
        }
        // Set only after the power has actually been spent.
        MainManager.Instance.couldReturnPower = true;
        valentinePop.gameObject.SetActive(false);
        ChatManager.Instance.StartGameValentine();
    }

    public void UnlockTouxiang()
    {
        // The limited avatar at index 1 is unlocked only while the flag "unlockTouxiang4_1" reads
        // 0.
        if (PlayerPrefs.GetInt("unlockTouxiang4_1", 0) == 0)
        {
            TouxiangManager.Instance.UnlockLimitedTouxiang(1);
        }
    }
}
