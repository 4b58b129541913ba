/*
 * Plays a coin-reward effect on a UI canvas with DOTween: GenerateGold records the spawn point,
 * scatters twenty coin images that fly to targetPos, and starts a coroutine that floats a "+count"
 * label up from targetPos. All spawned objects are parented to this transform and destroyed when
 * their tweens finish.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlyGold : MonoBehaviour
{
    /// <summary>
    /// Overwritten by every Awake, so Instance returns the last FlyGold to wake.
    /// </summary>
    static FlyGold instance;
    public static FlyGold Instance { 
        get 
        {
            return instance;
        } 
    }

    private void Awake()
    {
        instance = this;
    }

    public Transform flyGold;

    public Transform generatePos;
    public Transform targetPos;
    public Transform goldUp;

    public void GenerateGold(Transform pos,int count)
    {
        generatePos = pos;
        FlyGoldGenerate(targetPos);
        StartCoroutine(GoldUpAnima(count,0));
    }

    public void FlyGoldGenerate(Transform tarPos)
    {
        // Ten coins start 1 to 4 units right of the spawn point with a negative x offset; the
        // second loop places ten more 1 to 2 units left with a positive one.
        for (int i = 0; i < 10; i++)
        {
            Vector3 goldPo = generatePos.position + new Vector3(UnityEngine.Random.Range(1f, 4f), UnityEngine.Random.Range(-2f, 2f), 0);
            GenerateFlyGoldWithPos(goldPo, UnityEngine.Random.Range(-.6f, -.4f),tarPos);
        }
        for (int i = 0; i < 10; i++)
        {
            Vector3 goldPo = generatePos.position + new Vector3(UnityEngine.Random.Range(-2f, -1f), UnityEngine.Random.Range(-2f, 2f), 0);
            GenerateFlyGoldWithPos(goldPo, UnityEngine.Random.Range(.4f, .6f), tarPos);
        }
    }

    void GenerateFlyGoldWithPos(Vector3 goldPo,float offsetV3X,Transform tarPos)
    {
        float y = UnityEngine.Random.Range(-3.5f,-2.5f);
        float time = UnityEngine.Random.Range(.1f, 1f);
        Vector3 rotation = flyGold.rotation.eulerAngles + new Vector3(0, 0,UnityEngine.Random.Range(0, 360));
        
        Transform flygold = Instantiate(flyGold, goldPo, Quaternion.Euler(rotation), transform);
        // The two blendable moves sum to v3 (v3 minus the offset, plus the offset), so each coin
        // lands on the target, while the short offset move (0.1 to 1 s) first pushes it aside.
        Vector3 v3 = tarPos.position - goldPo;
        Vector3 v3Offset = new Vector3(offsetV3X, y, 0);
        flygold.DOBlendableMoveBy(v3 - v3Offset, UnityEngine.Random.Range(1.5f, 2.5f)).OnComplete(delegate () { Destroy(flygold.gameObject);}).SetEase(Ease.InOutQuart) ;
        flygold.DOBlendableMoveBy(v3Offset, time);
        flygold.GetComponent<Image>().DOFade(0, 1).SetDelay(1.5f);
    }

    IEnumerator GoldUpAnima(int count,float time)
    {
        yield return new WaitForSeconds(time);
        Transform up = Instantiate(goldUp, transform);
        up.position = targetPos.position;
        up.DOLocalMove(up.localPosition + Vector3.up * 50, 2).OnComplete(delegate () {Destroy(up.gameObject); } );
        up.GetComponentInChildren<Image>().DOFade(0, .5f).SetDelay(1.5f);
        up.GetComponentInChildren<Text>().DOFade(0, .5f).SetDelay(1.5f);
        // The goldUp prefab needs a child named count with a Text component.
        up.Find("count").GetComponent<Text>().text = "+" + count;
        
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            GenerateGold(generatePos,100);
            MoneyManager.Instance.GetMoney(100);
        }
    }

}
