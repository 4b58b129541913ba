/*
 * Drives the settings panel. Init, called after Awake, finds the panel under "Canvas", wires its
 * buttons and draws the toggle states. Music and haptic are stored in PlayerPrefs as 1 for on and
 * 2 for off, both on by default. Each click flips the value and redraws; the music toggle also
 * asks AudioManager to refresh the background music. Other managers call ButtonClickHaptic on
 * their buttons, and it vibrates only while haptics are on. ShowRate shows a rating popup at
 * certain levels.
 */
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;

public class SettingManager : MonoBehaviour
{
    private static SettingManager instance;
    public static SettingManager Instance { get { return instance; } }

    private Transform settingUi;
    private Transform content;
    private Button backBtn;
    private Button musicBtn;
    private Button hapticBtn;
    private Button yinsiBtn;
    private Button tiaokuanBtn;

    private void Awake()
    {
        instance = this;
    }
    public void Init()
    {
        // Every field stays null until Init runs, so OpenSetting and ButtonClickHaptic must not be
        // used before Init, except that ButtonClickHaptic needs only PlayerPrefs.
        settingUi =  GameObject.Find("Canvas").transform.Find("Setting");
        content = settingUi.Find("content");
        backBtn = content.Find("back").GetComponent<Button>();
        musicBtn = content.Find("music").Find("Button").GetComponent<Button>();
        hapticBtn = content.Find("haptic").Find("Button").GetComponent<Button>();
        yinsiBtn = content.Find("yinsi").GetComponent<Button>();
        tiaokuanBtn = content.Find("tiaokuan").GetComponent<Button>();

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            Instance.ButtonClickHaptic();
            CloseSetting();
        });
        musicBtn.onClick.RemoveAllListeners();
        musicBtn.onClick.AddListener(() =>
        {
            Instance.ButtonClickHaptic();
            if (PlayerPrefs.GetInt("music", 1) == 1)
            {
                PlayerPrefs.SetInt("music", 2);
            }
            else
            {
                PlayerPrefs.SetInt("music", 1);
            }
            UpdateUi();
            AudioManager.Instance.UpdateBgm();
        });
        hapticBtn.onClick.RemoveAllListeners();
        hapticBtn.onClick.AddListener(() =>
        {
            // The tap fires before the flip and follows the old setting. Turning haptics off still
            // gives one tap, and turning them on gives none.
            Instance.ButtonClickHaptic();
            if (PlayerPrefs.GetInt("haptic", 1) == 1)
            {
                PlayerPrefs.SetInt("haptic", 2);
            }
            else
            {
                PlayerPrefs.SetInt("haptic", 1);
            }
            UpdateUi();
        });
        yinsiBtn.onClick.RemoveAllListeners();
        yinsiBtn.onClick.AddListener(() =>
        {
            Instance.ButtonClickHaptic();
            // Application.OpenURL hands the fixed address to the platform to open outside the
            // game.
            Application.OpenURL("https://ohayoo.cn/game_sdk/fe/clauseNew?game=%E4%BD%A0%E4%BC%9A%E8%81%8A%E5%A4%A9%E5%90%97%20&company=Example%20Games%20Ltd.%20&register_address=1%20Example%20Street,%20Example%20City%20&update_date=2020-10-29&valid_date=2020-10-29");

        });
        tiaokuanBtn.onClick.RemoveAllListeners();
        tiaokuanBtn.onClick.AddListener(() =>
        {
            Instance.ButtonClickHaptic();
            Application.OpenURL("https://ohayoo.cn/game_sdk/fe/dealNew?game=%E4%BD%A0%E4%BC%9A%E8%81%8A%E5%A4%A9%E5%90%97&company=Example%20Games%20Ltd.");
        });
        UpdateUi();
    }
    public void OpenSetting()
    {
        settingUi.gameObject.SetActive(true);
        // From(0) grows the content from zero up to its current scale.
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        
    }
    private void CloseSetting()
    {
        // Resetting to full scale gives the next From(0) a full-size target, even if the panel
        // closed mid-animation.
        content.localScale = Vector3.one;
        settingUi.gameObject.SetActive(false);
    }
    private void UpdateUi()
    {
        // Any stored value other than 1 counts as off.
        bool music = PlayerPrefs.GetInt("music", 1) == 1;
        bool haptic = PlayerPrefs.GetInt("haptic", 1) == 1;
        content.Find("music").Find("open").gameObject.SetActive(music);
        content.Find("music").Find("close").gameObject.SetActive(!music);
        content.Find("haptic").Find("open").gameObject.SetActive(haptic);
        content.Find("haptic").Find("close").gameObject.SetActive(!haptic);

    }
    public void ButtonClickHaptic()
    {
        if (PlayerPrefs.GetInt("haptic", 1) != 1)
        {
            return;
        }
        MMVibrationManager.Haptic(HapticTypes.LightImpact);
    }

    public void ShowRate()
    {
        int level = PlayerPrefs.GetInt("level", 1);
        // Only levels 2, 5 and 10 show the popup. Other levels, and the default of 1, do nothing.
        switch (level)
        {
            case 2:
            case 5:
            case 10:
                AppraterScript.ShowRaterPopup();
                break;
        }
    }
}
