/*
 * Puts a text object in Arial under the Canvas's TipPop child; after time seconds DOTween fades it
 * out over half a second, then the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 飘字提示 TipPop
/// </summary>
public static class TipPop
{
    public static void GenerateTip(string tip, float time)
    {
        Text text = new GameObject("tip").AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.transform.SetParent(GameObject.Find("Canvas").transform.Find("TipPop"), false);
        text.text = tip;
        text.DOFade(0, 0.5f).SetDelay(time).OnComplete(() =>
        {
            Object.Destroy(text.gameObject);
        });
    }
}
