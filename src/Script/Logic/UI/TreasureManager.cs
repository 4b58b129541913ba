using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TreasureManager:MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance is null until this component has woken, and the last instance to
    /// wake replaces any earlier one.
    /// </summary>
    private static TreasureManager instance;
    public static TreasureManager Instance {
        get {
            return instance;
        }
    }


    public GameObject flyTouxiang;

    private Transform treasureTrans;
    private Transform progress;
    private Button closeBtn;
    private Button openBtn;

    /// <summary>
    /// Number of progress slots currently drawn full, from 0 to 5; UpdateAnima animates from this
    /// value up to the saved count and then stores that count here.
    /// </summary>
    private int curFillCount = 0;
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must run after Awake and once the Canvas/Main/Treasure hierarchy exists, since every
    /// transform is looked up by name; it draws the saved progress at once, without animation.
    /// </summary>
    public void Init()
    {
        treasureTrans = GameObject.Find("Canvas").transform.Find("Main").Find("Treasure");

        progress = treasureTrans.Find("progress");
        closeBtn = treasureTrans.Find("reward").Find("close").GetComponent<Button>();
        openBtn = treasureTrans.Find("reward").Find("open").GetComponent<Button>();

        curFillCount = PlayerPrefs.GetInt("treasureFillCount", 0);

        // A saved count above 5 is clamped, so 7 shows five full slots and the open button.
        if(curFillCount > 5)
        {
            curFillCount = 5;
        }

        // Every slot is emptied first and then the first curFillCount are filled; progress needs
        // at least five children or GetChild throws.
        foreach(Transform child in progress)
        {
            child.Find("fill").GetComponent<Image>().fillAmount = 0;
        }
        for (int i = 0; i < curFillCount; i++)
        {
            progress.GetChild(i).Find("fill").GetComponent<Image>().fillAmount = 1;
        }

        bool finished = curFillCount >= 5;

        closeBtn.gameObject.SetActive(!finished);
        openBtn.gameObject.SetActive(finished);

        // Removing old listeners keeps a repeated Init from stacking duplicate click handlers.
        closeBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.AddListener(delegate {
            SettingManager.Instance.ButtonClickHaptic();
            // Resetting the rotation before the punch keeps rapid repeated clicks from leaving the
            // button tilted.
            closeBtn.transform.localEulerAngles = Vector3.zero;
            closeBtn.transform.DOPunchRotation(new Vector3(0, 0, -20), 0.5f, 10);
        });


        openBtn.onClick.RemoveAllListeners();
        openBtn.onClick.AddListener(delegate {
            SettingManager.Instance.ButtonClickHaptic();
            TTADManager.Instance.AdButtonClick(TTADManager.ReqType.Treasure, "打开宝箱" , "-1");
            // The click is still reported before this check, but nothing is shown when couldShow
            // is false.
            if (!TTADManager.Instance.couldShow)
            {
                TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                return;
            }
            TTADManager.Instance.AdShow(TTADManager.ReqType.Treasure, "打开宝箱", "-1");
            TTADManager.Instance.AutoShowReward();
            TTADManager.Instance.CheckRewardEvent();
            // On reward the saved count goes back to 0, a random touxiang is unlocked, and
            // curFillCount is zeroed before UpdateUi so that all slots fade out.
            TTADManager.Instance.RewardFinish += delegate
            {
                //保存视频看完事件数据
                TTADManager.Instance.AdShowEnd(TTADManager.ReqType.Treasure, "打开宝箱", "", "success");

                //重置宝箱
                PlayerPrefs.SetInt("treasureFillCount", 0);
                TouxiangManager.Instance.UnlockRandomTouxiang(Vector3.zero, true);
                curFillCount = 0;

                UpdateUi();
            };

            // When the saved noAd value is 2, CheatRewardFinish is called straight after the show
            // calls.
            if (PlayerPrefs.GetInt("noAd", 1) == 2)
            {
                TTADManager.Instance.CheatRewardFinish();
            }
        });
    }


    public void UpdateUi()
    {
        StartCoroutine("UpdateAnima");
    }

    /// <summary>
    /// Fills the slots between curFillCount and the saved count one at a time, 0.5 s each, then
    /// fades out the slots above the count and swaps the buttons; with curFillCount 2 and a saved
    /// count of 4, children 2 and 3 fill over one second.
    /// </summary>
    IEnumerator UpdateAnima()
    {
        int treasureFillCount = PlayerPrefs.GetInt("treasureFillCount", 0);
        if(treasureFillCount >= 5)
        {
            treasureFillCount = 5;
        }
        //进度条动画
        for (int i = curFillCount + 1; i <= treasureFillCount; i++)
        {
            if (i != 0)
            {
                var image = progress.GetChild(i - 1).Find("fill").GetComponent<Image>();
                image.fillAmount = 0;
                image.DOFillAmount(1, 0.5f);

                yield return new WaitForSeconds(0.5f);
            }
        }

        //刷新进度条
        curFillCount = treasureFillCount;
        // Slots above the saved count fade to empty; after a reset to 0, all five fade.
        for (int i = treasureFillCount+1; i <= 5; i++)
        {
            if (i != 0)
            {
                progress.GetChild(i-1).Find("fill").GetComponent<Image>().DOFillAmount(0, 0.5f);
            }
        }

        //切换开宝箱按钮
        if (treasureFillCount >= 5)
        {
           
            // Both buttons stay active while the closed one fades out and the open one and its ad
            // icon fade in; the closed button is hidden once the 0.5 s fade ends.
            closeBtn.gameObject.SetActive(true);
            openBtn.gameObject.SetActive(true);

            closeBtn.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            openBtn.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            openBtn.transform.Find("ad").GetComponent<Image>().color = new Color(1, 1, 1, 0);
            closeBtn.GetComponent<Image>().DOFade(0, 0.5f);
            openBtn.GetComponent<Image>().DOFade(1, 0.5f);
            openBtn.transform.Find("ad").GetComponent<Image>().DOFade(1, 0.5f);
            yield return new WaitForSeconds(0.5f);

            closeBtn.gameObject.SetActive(false);
        }
        else
        {
            closeBtn.gameObject.SetActive(true);
            openBtn.gameObject.SetActive(false);

            closeBtn.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            openBtn.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
    }


    /// <summary>
    /// Spawns a flyTouxiang copy under Main showing sprite index-1 from the array picked by page (1
    /// gold, 2 ad, 3 level), so index is 1-based; any other page keeps the prefab's sprite.
    /// </summary>
    public void GenerateTouxiang(int page,int index,Vector3 flyPos,bool selfPos)
    {
        Transform fly = Instantiate(flyTouxiang, GameObject.Find("Canvas").transform.Find("Main")).transform;
        
        Sprite[] sprites=null;
        if(page == 1)
        {
            sprites = TouxiangManager.Instance.goldSprites;
        }
        else if (page == 2)
        {
            sprites = TouxiangManager.Instance.adSprites;
        }
        else if (page == 3)
        {
            sprites = TouxiangManager.Instance.levelSprites;
        }
        if(sprites != null)
        {
            fly.GetComponent<Image>().sprite = sprites[index-1];
        }
        // With selfPos the flight starts at the open button and flyPos is ignored.
        if (selfPos)
        {
            fly.position = openBtn.transform.position;
        }
        else
        {
            fly.position = flyPos;
        }
        Vector3 targetPos = GameObject.Find("Canvas").transform.Find("Main").Find("touxiang").position;


        // From() grows the copy from scale 0 to its prefab scale; when that ends, the 1 s move,
        // shrink to 0.2 and 60° turn start together, and the shrink's completion destroys the
        // copy.
        fly.DOScale(0, 0.5f).From().SetEase(Ease.OutBack).OnComplete(delegate {
            fly.DOMove(targetPos, 1).SetEase(Ease.InBack);
            fly.DOScale(0.2f, 1).SetEase(Ease.InBack).OnComplete(delegate {
                Destroy(fly.gameObject);
            });
            fly.DOLocalRotate(new Vector3(0, 0, 60), 1);
        });

        

        // The page switch happens at once, without waiting for the flight.
        TouxiangManager.Instance.GoToPage(page);
    }
}
