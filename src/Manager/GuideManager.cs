/*
 * Shows the tutorial overlay over a target: it moves the hand onto the target, sets the tip text,
 * and makes a click on the overlay hide it and pass the click on to the target's button.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 新手引导 GuideManager
/// </summary>
public class GuideManager : MonoBehaviour
{
    private static GuideManager instance;
    public static GuideManager Instance { get { return instance; } }

    private void Awake()
    {
        instance = this;
    }

    public void ShowGuide(RectTransform target, string tip)
    {
        Transform guide = GameObject.Find("Canvas").transform.Find("Guide");
        guide.gameObject.SetActive(true);
        guide.Find("hand").position = target.position;
        guide.Find("tip").GetComponent<Text>().text = tip;

        Button button = guide.GetComponent<Button>();
        // Clearing first keeps only the latest target, so calling ShowGuide again never fires an
        // earlier target.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            guide.gameObject.SetActive(false);
            // The parent search includes the target itself; children are tried only when it finds
            // nothing, and with neither no click is forwarded.
            Button targetButton = target.GetComponentInParent<Button>() ?? target.GetComponentInChildren<Button>();
            if (targetButton != null)
            {
                targetButton.onClick.Invoke();
            }
        });
    }
}
