/*
 * Keeps the gold balance under the PlayerPrefs key "money", which reads as 0 when missing. After
 * each change it writes the formatted amount into the gold counters of the Main, Friends, Touxiang
 * and Settle screens.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 金币管理 MoneyManager
/// </summary>
public class MoneyManager : MonoBehaviour
{
    private static MoneyManager instance;
    public static MoneyManager Instance { get { return instance; } }

    private void Awake()
    {
        instance = this;
    }

    public void GetMoney(int count)
    {
        PlayerPrefs.SetInt("money", PlayerPrefs.GetInt("money", 0) + count);
        UpdateMoney();
    }

    public bool UseMoney(int count)
    {
        int money = PlayerPrefs.GetInt("money", 0);
        // A spend larger than the balance fails and changes nothing. A count of zero or less
        // always succeeds, and a negative count adds gold: with 50 gold, UseMoney(80) returns
        // false and UseMoney(-20) leaves 70.
        if (count > 0 && count > money)
        {
            return false;
        }
        PlayerPrefs.SetInt("money", money - count);
        UpdateMoney();
        return true;
    }

    public void UpdateMoney()
    {
        // Amounts are shortened for display, for example 1500 becomes "1.5K".
        string money = Conversion.StringUnit(PlayerPrefs.GetInt("money", 0));
        Transform canvas = GameObject.Find("Canvas").transform;
        foreach (string screen in new[] { "Main", "Friends", "Touxiang", "Settle" })
        {
            canvas.Find(screen).Find("gold").Find("count").GetComponent<Text>().text = money;
        }
    }
}
