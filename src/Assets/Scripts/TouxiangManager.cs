/*
 * Drives a four-page, horizontally scrolled picker of portrait sprites, which the player unlocks
 * and selects. Every unlock and the current choice persist in PlayerPrefs: keys
 * "unlockTouxiang{page}_{index}" with 1-based indices, plus "touxiangPage" and "touxiangIndex".
 * Init must run first. It caches the UI under Canvas/Touxiang, wires the buttons, fills each grid
 * from the sprite arrays and restores the saved page. The four pages unlock in different ways:
 * gold purchases pick a random locked slot, ad slots unlock after a reward callback, level and
 * limited slots are unlocked by outside calls, and UnlockRandomTouxiang picks from pages 1 to 3.
 * Update turns mouse drags into page snaps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class TouxiangManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the most recently awakened instance wins.
    /// </summary>
    private static TouxiangManager instance;
    public static TouxiangManager Instance { get => instance; }
    /// <summary>
    /// Indexed by page-1 and then index-1, so the order gold, ad, level, limited must match page
    /// numbers 1 to 4. It is filled in Init, and both SelectTouxiang and UpdateUi depend on it.
    /// </summary>
    List<Sprite[]> allSprites = new List<Sprite[]>();

    public Sprite defaltSprite;
    public Sprite waitSprite;
    public Sprite[] goldSprites;
    public Sprite[] adSprites;
    public Sprite[] levelSprites;
    public Sprite[] limitedSprites;
    public Sprite[] targetSprites;
    /// <summary>
    /// World-space nudge added to a slot's position when placing the selection marker: (65, 60) /
    /// 12 is about (5.42, 5.0).
    /// </summary>
    Vector3 touxiangSelectOffset = new Vector3(65, 60) / 12;

    Transform touxiangUi;
    Button backBtn;
    Text goldText;
    Image curTouxiang;
    Button goldPointBtn;
    Button adPointBtn;
    Button levelPointBtn;
    Button limitedPointBtn;

    Transform totalTouxiangParent;
    Transform goldTouxiangParent;
    Transform adTouxiangParent;
    Transform levelTouxiangParent;
    Transform limitedTouxiangParent;

    Button buyBtn;
    Text buyPrice;
    Transform selectedImage;
    Transform buySelectedBg;
    public Transform unlockAnima;
    /// <summary>
    /// Page shown in the scroll view, kept between 1 and 4 by GoToPage and used by Update to work
    /// out the neighbouring pages.
    /// </summary>
    int curPageIndex = 1;
    /// <summary>
    /// Pointer position at the last left-button press. Update compares it with the release position
    /// to detect a swipe.
    /// </summary>
    Vector2 mouseDownPos = Vector2.zero;

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        // Every lookup below is by hierarchy name, so renaming or reordering these objects breaks
        // Init. The children named "1" to "4" under ChangePoint and Content must line up with the
        // page numbers.
        touxiangUi = GameObject.Find("Canvas").transform.Find("Touxiang");
        backBtn = touxiangUi.Find("back").GetComponent<Button>();
        goldText = touxiangUi.Find("gold").Find("count").GetComponent<Text>();
        curTouxiang = touxiangUi.Find("curTouxiang").GetComponent<Image>();
        goldPointBtn = touxiangUi.Find("ChangePoint").Find("1").GetComponent<Button>();
        adPointBtn = touxiangUi.Find("ChangePoint").Find("2").GetComponent<Button>();
        levelPointBtn = touxiangUi.Find("ChangePoint").Find("3").GetComponent<Button>();
        limitedPointBtn = touxiangUi.Find("ChangePoint").Find("4").GetComponent<Button>();

        totalTouxiangParent = touxiangUi.Find("Scroll View").Find("Viewport").Find("Content");
        goldTouxiangParent = totalTouxiangParent.Find("1");
        adTouxiangParent = totalTouxiangParent.Find("2");
        levelTouxiangParent = totalTouxiangParent.Find("3");
        limitedTouxiangParent = totalTouxiangParent.Find("4");

        buyBtn = totalTouxiangParent.Find("Buy").GetComponent<Button>();
        buyPrice = buyBtn.transform.Find("price").GetComponent<Text>();
        selectedImage = totalTouxiangParent.Find("selectImage");
        buySelectedBg = totalTouxiangParent.Find("buySelectedBg");

        // Built here rather than in the field initializer because the inspector arrays are
        // assigned only after construction. It has to come before InitTouxiang and UpdateUi.
        allSprites = new List<Sprite[]>(){goldSprites, adSprites, levelSprites, limitedSprites};

        // Listeners are cleared before adding so that calling Init more than once does not stack
        // duplicate handlers.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            CloseTouxiang();
        });

        goldPointBtn.onClick.RemoveAllListeners();
        goldPointBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            GoToPage(1);
        });

        adPointBtn.onClick.RemoveAllListeners();
        adPointBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            GoToPage(2);
        });

        levelPointBtn.onClick.RemoveAllListeners();
        levelPointBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            GoToPage(3);
        });

        limitedPointBtn.onClick.RemoveAllListeners();
        limitedPointBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            GoToPage(4);
        });
        
        buyBtn.onClick.RemoveAllListeners();
        buyBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            BuyTouxiang();
        });

        // Any scroll movement raises the flag. Update only snaps pages on release when the content
        // actually moved, so a plain tap on a slot does not trigger a page change.
        var scroll = touxiangUi.Find("Scroll View").GetComponent<ScrollRect>();
        scroll.onValueChanged.RemoveAllListeners();
        scroll.onValueChanged.AddListener((Vector2 v2)=>
        {
            scrollValueChange = true;
        });

        InitTouxiang();
        UpdateUi();

        // Opens on the page of the saved selection. It falls back to page 1 when nothing has been
        // chosen yet.
        int index = PlayerPrefs.GetInt("touxiangPage", 1);
        GoToPage(index);

        InitTargetTouxiangDic();
    }

    public void OpenTouxiang()
    {
        touxiangUi.gameObject.SetActive(true);
        UpdateUi();
        MainManager.Instance.HideMain();
        MoneyManager.Instance.UpdateMoney();

        // Shows the purchase guide once, and only after the first guide step has been recorded.
        // The second flag is written before ShowGuide so the guide is not shown again.
        if(PlayerPrefs.GetInt("TouxiangGuide1", 0) == 1 && PlayerPrefs.GetInt("TouxiangGuide2", 0) == 0)
        {
            PlayerPrefs.SetInt("TouxiangGuide2", 1);
            GuideManager.Instance.ShowGuide(buyBtn.transform.Find("guideArea").GetComponent<RectTransform>(), "");
        }
    }

    void CloseTouxiang()
    {
        // Hiding is deferred to the mask callback, so the screen swap happens behind the mask
        // rather than on the click itself.
        MainManager.Instance.ShowMask(()=>
        {
            touxiangUi.gameObject.SetActive(false);
            MainManager.Instance.ShowMain();
        });
    }

    /// <summary>
    /// Persists the unlock, removes the lock overlays, selects the portrait and plays the unlock
    /// effect over that slot. Page 2's "ad" badge is not touched here, so ad callers hide it
    /// themselves.
    /// </summary>
    void UnlockTouxiang(int page, int index)
    {
        PlayerPrefs.SetInt("unlockTouxiang"+page+"_"+index, 1);
        totalTouxiangParent.Find(page+"").GetChild(index-1).Find("unlock").gameObject.SetActive(false);
        totalTouxiangParent.Find(page+"").GetChild(index-1).Find("goldUnlock").gameObject.SetActive(false);
        SelectTouxiang(page, index);
        var imagePos = totalTouxiangParent.Find(page+"").GetChild(index-1).position;
        buySelectedBg.position = imagePos;

        if(page == 3)
        {
            totalTouxiangParent.Find(page+"").GetChild(index-1).Find("levelUnlock").gameObject.SetActive(false);
        }

        if(page == 4)
        {
            totalTouxiangParent.Find(page+"").GetChild(index-1).Find("limitedUnlock").gameObject.SetActive(false);
        }
        
        buySelectedBg.gameObject.SetActive(true);
        // The effect is parented to buySelectedBg, so it follows that highlight. Its images fade
        // in from transparent over 0.5 s.
        var anima = Instantiate(unlockAnima, buySelectedBg).transform;
        var images = anima.GetComponentsInChildren<Image>();
        foreach(var v in images)
        {
            v.DOFade(0, 0.5f).From();
            if(v.name == "rotate")
            {
                v.transform.DOKill();
                v.transform.localEulerAngles = Vector3.zero;
                // The "rotate" image turns 45 degrees every 0.5 s. The loop is incremental and
                // infinite, so the rotation keeps accumulating. DOKill first removes any tween
                // already running on that transform.
                v.transform.DOLocalRotate(new Vector3(0, 0, 45), 0.5f, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
            }
        }
        // Once the 1 s punch finishes, the images fade out over 0.5 s after a 0.5 s delay. The
        // highlight is hidden 1 s later through Invoke, by method name, so HidebuySelectedBg must
        // keep that exact name.
        buySelectedBg.DOPunchScale(Vector3.one*0.1f, 1, 3, 0.1f).OnComplete(()=>
        {
            Invoke("HidebuySelectedBg", 1);
            foreach(var v in images)
            {
                v.DOFade(0, 0.5f).SetDelay(0.5f);
            }
        });
    }

    void HidebuySelectedBg()
    {
        buySelectedBg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Entry point for unlocking level slots from outside. The index is 1-based, so the first level
    /// slot is index 1.
    /// </summary>
    public void UnlockLevelTouxiang(int index)
    {
        UnlockTouxiang(3, index);
    }

    public void UnlockLimitedTouxiang(int index)
    {
        UnlockTouxiang(4, index);
    }

    /// <summary>
    /// Each sprite array must have at least as many entries as its parent has children. Every
    /// slot's button re-reads its unlock key when clicked, because unlocks can happen after Init.
    /// </summary>
    void InitTouxiang()
    {
        // 第一页头像
        for(int i = 0; i < goldTouxiangParent.childCount; i++)
        {
            var child = goldTouxiangParent.GetChild(i);
            child.Find("Image").GetComponent<Image>().sprite = goldSprites[i];
            int page = 1;
            var hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+(i+1), 0) == 1;
            child.Find("unlock").gameObject.SetActive(!hasUnlock);
            child.Find("goldUnlock").gameObject.SetActive(!hasUnlock);
            var btn = child.Find("Image").GetComponent<Button>();
            // A per-iteration copy, so each lambda captures its own 1-based index instead of the
            // shared loop variable.
            int index = i+1;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(()=>
            {
                SettingManager.Instance.ButtonClickHaptic();
                hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+index, 0) == 1;
                if(hasUnlock)
                {
                    SelectTouxiang(page, index);
                }
                else
                {
                    TipPop.GenerateTip("头像未解锁", 0.5f);
                }
            });
        }

        // 第二页头像
        for(int i = 0; i < adTouxiangParent.childCount; i++)
        {
            var child = adTouxiangParent.GetChild(i);
            child.Find("Image").GetComponent<Image>().sprite = adSprites[i];
            int page = 2;
            var hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+(i+1), 0) == 1;
            child.Find("unlock").gameObject.SetActive(!hasUnlock);
            child.Find("ad").gameObject.SetActive(!hasUnlock);
            var btn = child.Find("Image").GetComponent<Button>();
            int index = i+1;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(()=>
            {
                SettingManager.Instance.ButtonClickHaptic();
                hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+index, 0) == 1;
                if(hasUnlock)
                {
                    SelectTouxiang(page, index);
                }
                else
                {
                    // A locked ad slot first reports the click. Only when an ad can be shown does
                    // it show the ad and subscribe the unlock to RewardFinish. The handler closes
                    // over this slot's page, index and child.
                    TTADManager.Instance.AdButtonClick(1, "解锁广告头像", "-1");
                    if(TTADManager.Instance.couldShow)
                    {
                        TTADManager.Instance.AdShow(1, "解锁广告头像", "-1");
                        TTADManager.Instance.AutoShowReward();
                        TTADManager.Instance.CheckRewardEvent();
                        TTADManager.Instance.RewardFinish+=()=>{
                            TTADManager.Instance.AdShowEnd(1, "解锁广告头像", "", "success");
                            UnlockTouxiang(page, index);
                            child.Find("ad").gameObject.SetActive(false);
                        };
                        // When the stored "noAd" value is 2, the reward is completed immediately
                        // through CheatRewardFinish.
                        if(PlayerPrefs.GetInt("noAd", 1) == 2)
                        {
                            TTADManager.Instance.CheatRewardFinish();
                        }
                    }
                    else
                    {
                        TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                    }
                }
            });
        }

        for(int i = 0; i < levelTouxiangParent.childCount; i++)
        {
            var child = levelTouxiangParent.GetChild(i);
            child.Find("Image").GetComponent<Image>().sprite = levelSprites[i];
            int page = 3;
            var hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+(i+1), 0) == 1;
            child.Find("unlock").gameObject.SetActive(!hasUnlock);
            child.Find("levelUnlock").gameObject.SetActive(!hasUnlock);
            var btn = child.Find("Image").GetComponent<Button>();
            int index = i+1;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(()=>
            {
                SettingManager.Instance.ButtonClickHaptic();
                hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+index, 0) == 1;
                if(hasUnlock)
                {
                    SelectTouxiang(page, index);
                }
                else
                {
                    TipPop.GenerateTip("头像未解锁", 0.5f);
                }
            });
        }

        // Only the first limited slot gets its real sprite and a click handler. Any later slot
        // shows waitSprite with both overlays on and has no listener.
        int canUnlockCount = 1;

        for(int i = 0; i < canUnlockCount; i++)
        {
            var child = limitedTouxiangParent.GetChild(i);
            child.Find("Image").GetComponent<Image>().sprite = limitedSprites[i];
            int page = 4;
            var hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+(i+1), 0) == 1;
            child.Find("unlock").gameObject.SetActive(!hasUnlock);
            child.Find("limitedUnlock").gameObject.SetActive(!hasUnlock);
            var btn = child.Find("Image").GetComponent<Button>();
            int index = i+1;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(()=>
            {
                SettingManager.Instance.ButtonClickHaptic();
                hasUnlock = PlayerPrefs.GetInt("unlockTouxiang"+page+"_"+index, 0) == 1;
                if(hasUnlock)
                {
                    SelectTouxiang(page, index);
                }
                else
                {
                    TipPop.GenerateTip("头像未解锁", 0.5f);
                }
            });
        }

        for(int i = canUnlockCount; i < limitedTouxiangParent.childCount; i++)
        {
            var child = limitedTouxiangParent.GetChild(i);
            child.Find("Image").GetComponent<Image>().sprite = waitSprite;
            child.Find("unlock").gameObject.SetActive(true);
            child.Find("waitUnlock").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Writes the choice to PlayerPrefs, then updates the preview image and moves the marker onto
    /// the slot. It assumes that page and index point to an existing sprite and child.
    /// </summary>
    void SelectTouxiang(int page, int index)
    {
        PlayerPrefs.SetInt("touxiangPage", page);
        PlayerPrefs.SetInt("touxiangIndex", index);
        curTouxiang.sprite = allSprites[page-1][index-1];
        selectedImage.gameObject.SetActive(true);
        selectedImage.position = totalTouxiangParent.Find(page+"").GetChild(index-1).position + touxiangSelectOffset;
    }

    /// <summary>
    /// Gathers the locked gold slots, 1-based, and charges the current price only if at least one
    /// remains. Money is checked through UseMoney, and the purchase goes ahead only when it returns
    /// true.
    /// </summary>
    void BuyTouxiang()
    {
        List<int> lockIndexList = new List<int>();
        for(int i = 0; i < goldTouxiangParent.childCount; i++)
        {
            if(PlayerPrefs.GetInt("unlockTouxiang"+1+"_"+(i+1), 0) != 1)
            {
                lockIndexList.Add(i+1);
            }
        }

        int price = GetTouxiangPrice();
        if(lockIndexList.Count > 0)
        {
            var hasEnoughMoney = MoneyManager.Instance.UseMoney(price);
            if(hasEnoughMoney)
            {
                // The coroutine runs synchronously up to its first yield, so the purchase counter
                // is already raised when UpdateUi runs. The button therefore shows the next price
                // straight away.
                StartCoroutine(BuyTouxiangAnima(lockIndexList));
                UpdateUi();
            }
            else
            {
                TipPop.GenerateTip("金币不足", 0.5f);
            }
        }
        else
        {
            TipPop.GenerateTip("头像已全解锁", 0.5f);
        }
    }

    /// <summary>
    /// Bumps the purchase counter, disables the buy button, then unlocks one gold slot. With
    /// several locked slots, the highlight hops 20 times at 0.1 s each, about 2 s, and lands on the
    /// final pick.
    /// </summary>
    IEnumerator BuyTouxiangAnima(List<int> lockIndexList)
    {
        int selectCount = 0;
        int randIndex = 0;
        int lastIndex = 0;

        PlayerPrefs.SetInt("UnlockGoldTouxiangCount", PlayerPrefs.GetInt("UnlockGoldTouxiangCount", 0)+1);

        buyBtn.interactable = false;
        buySelectedBg.gameObject.SetActive(true);
        // The hop loop needs at least two candidates. With a single locked slot, the inner loop
        // could never pick an index that differs from the previous one, so that case unlocks
        // directly.
        if(lockIndexList.Count > 1)
        {
            while(selectCount < 20)
            {
                selectCount++;
                // Redraws until the pick differs from the previous hop. On the first hop both
                // values start at 0, which is never a valid 1-based index, so any pick is
                // accepted.
                while(randIndex == lastIndex)
                {
                    randIndex = lockIndexList[Random.Range(0, lockIndexList.Count)];
                }
                lastIndex = randIndex;
                var imagePos = goldTouxiangParent.GetChild(randIndex-1).position;
                buySelectedBg.DOMove(imagePos, 0.1f);
                yield return new WaitForSeconds(0.1f);
            }
            UnlockTouxiang(1, randIndex);
        }
        else
        {
            UnlockTouxiang(1, lockIndexList[0]);
        }
        
        buyBtn.interactable = true;
    }

    /// <summary>
    /// Refreshes the gold label, the preview sprite, the marker position and the buy price from
    /// PlayerPrefs. A saved index of 0 means no choice has been made, so it shows defaltSprite and
    /// hides the marker.
    /// </summary>
    void UpdateUi()
    {
        var goldCount = PlayerPrefs.GetInt("money", 0);
        goldText.text = Conversion.StringUnit(goldCount);

        var touxiangPage = PlayerPrefs.GetInt("touxiangPage", 1);
        int touxiangIndex = PlayerPrefs.GetInt("touxiangIndex", 0);

        var price = GetTouxiangPrice();
        selectedImage.gameObject.SetActive(true);
        if(touxiangIndex == 0)
        {
            selectedImage.gameObject.SetActive(false);
            curTouxiang.sprite = defaltSprite;
        }
        else
        {
            curTouxiang.sprite = allSprites[touxiangPage-1][touxiangIndex-1];
            selectedImage.position = totalTouxiangParent.Find(touxiangPage+"").GetChild(touxiangIndex-1).position + touxiangSelectOffset;
        }

        // A price of 0 happens only before the first gold purchase. In that case the label shows
        // fixed text instead of a number.
        if(price == 0)
        {
            buyPrice.text = "免费";
        }
        else
        {
            buyPrice.text = Conversion.StringUnit(price);
        }
    }

    /// <summary>
    /// Price steps by the number of gold purchases, capped at the last entry. For example, 0
    /// purchases costs 0, 3 purchases gives prices[3] = 150, and 8 or more purchases always costs
    /// 1000.
    /// </summary>
    int GetTouxiangPrice()
    {
        int[] prices = new int[]{0, 50, 100, 150, 200, 400, 600, 800, 1000};
        int openCount = PlayerPrefs.GetInt("UnlockGoldTouxiangCount", 0);
        if(openCount > 8)
        {
            openCount = 8;
        }
        return prices[openCount];
    }

    /// <summary>
    /// Clamps to pages 1 to 4 and tweens the scroll to 0, 0.333, 0.666 or 1 over 0.5 s. For
    /// example, GoToPage(0) from a left swipe on page 1 stays on page 1. It then turns on the green
    /// dot only for the child at curPageIndex-1.
    /// </summary>
    public void GoToPage(int index)
    {
        var scroll = touxiangUi.Find("Scroll View").GetComponent<ScrollRect>();
        if(index <= 1)
        {
            scroll.DOHorizontalNormalizedPos (0, 0.5f);
            curPageIndex = 1;
        }
        else if(index == 2)
        {
            scroll.DOHorizontalNormalizedPos (0.333f, 0.5f);
            curPageIndex = 2;
        }
        else if(index == 3)
        {
            scroll.DOHorizontalNormalizedPos (0.666f, 0.5f);
            curPageIndex = 3;
        }
        else if(index >= 4)
        {
            scroll.DOHorizontalNormalizedPos (1, 0.5f);
            curPageIndex = 4;
        }

        var parentTrans = touxiangUi.Find("ChangePoint");
        for(int i = 0; i < parentTrans.childCount; i++)
        {
            var child = parentTrans.GetChild(i);
            if(curPageIndex-1 == i)
            {
                child.Find("white").gameObject.SetActive(false);
                child.Find("green").gameObject.SetActive(true);
            }
            else
            {
                child.Find("white").gameObject.SetActive(true);
                child.Find("green").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Set by the ScrollRect listener in Init and cleared by Update on mouse release.
    /// </summary>
    bool scrollValueChange = false;

    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            mouseDownPos = Input.mousePosition;
        }

        // A release with no scroll movement returns early, so ordinary clicks leave the page
        // alone.
        if(Input.GetMouseButtonUp(0))
        {
            if(!scrollValueChange)
            {
                return;
            }
            scrollValueChange = false;
            int prev = curPageIndex - 1;
            int next = curPageIndex + 1;
            // A swipe of more than 90 pixels either way changes page. For example, pressing at
            // x=500 and releasing at x=380 gives dif = -120, which moves to the next page. A
            // smaller drag snaps back to the current page.
            float dif = Input.mousePosition.x - mouseDownPos.x;
            if(dif < -90f)
            {
                GoToPage(next);
            }
            else if(dif > 90f)
            {
                GoToPage(prev);
            }
            else
            {
                GoToPage(curPageIndex);
            }
        }
    }

    /// <summary>
    /// Returns the same sprite that UpdateUi previews: defaltSprite when the saved index is 0,
    /// otherwise allSprites[page-1][index-1].
    /// </summary>
    public Sprite GetCurTouxiang()
    {
        int touxiangPage = PlayerPrefs.GetInt("touxiangPage", 1);
        int touxiangIndex = PlayerPrefs.GetInt("touxiangIndex", 0);

        if(touxiangIndex == 0)
        {
            return defaltSprite;
        }
        else
        {
            return allSprites[touxiangPage-1][touxiangIndex-1];
        }
    }

    Dictionary<string, Sprite> targetTouxiangDic;

    /// <summary>
    /// Pairs each name with the targetSprites entry at the same position. targetSprites needs at
    /// least as many entries as names, and the names must be unique, because Dictionary.Add throws
    /// on a repeated key.
    /// </summary>
    void InitTargetTouxiangDic()
    {
        targetTouxiangDic = new Dictionary<string, Sprite>();
        string[] touxiangStr = new string[]{"皮皮", "梨梨", "哥哥", "Tony Wong", "老婆", "兄弟", "男闺蜜", "相亲对象", "AI机器人", "新晋打工人", "妈妈", "数学老师", "骗子", "快递小哥", "小宇爸爸", "白羊座", "金牛座", "双子座", "巨蟹座", "狮子座", "处女座", "天秤座", "天蝎座", "射手座", "摩羯座", "水瓶座", "双鱼座", "姐姐", "隔壁同学", "傻小子", "绿茶", "小明", "学霸", "马小云", "小美", "冰冰", "川建国", "Siri", "岚", "丽琨", "爸爸", "博远", "盖拉", "老公", "强东", "甜甜", "王小强", "网球社学妹", "语嫣", "张姨太", "芝芝", "十九", "语文老师", "小黑", "小白", "班主任", "小王爷", "沙雕朋友", "于老师", "黑心老板", "莎莎", "摩托", "晚晚", "姑姑", "李亦靓", "大姨", "婶婶", "安安"};
        for(int i = 0; i < touxiangStr.Length; i++)
        {
            targetTouxiangDic.Add(touxiangStr[i], targetSprites[i]);
        }
    }

    public Sprite GetTouxiangSprite(string name)
    {
        // The indexer throws KeyNotFoundException for a name that is not in the table.
        return targetTouxiangDic[name];
    }

    /// <summary>
    /// Picks a page uniformly from pages 1 to 3 that still have a locked slot, then picks a locked
    /// slot on that page uniformly. For example, with gold full, 2 ad slots locked and 5 level
    /// slots locked, each ad slot has a 1/4 chance and each level slot a 1/10 chance. Page 4 is
    /// never chosen.
    /// </summary>
    public void UnlockRandomTouxiang(Vector3 flyPos, bool selfPos)
    {
        List<int> goldIndex = new List<int>();
        for(int i = 0; i < goldTouxiangParent.childCount; i++)
        {
            if(PlayerPrefs.GetInt("unlockTouxiang"+1+"_"+(i+1), 0) != 1)
            {
                goldIndex.Add(i+1);
            }
        }

        List<int> adIndex = new List<int>();
        for(int i = 0; i < adTouxiangParent.childCount; i++)
        {
            if(PlayerPrefs.GetInt("unlockTouxiang"+2+"_"+(i+1), 0) != 1)
            {
                adIndex.Add(i+1);
            }
        }

        List<int> levelIndex = new List<int>();
        for(int i = 0; i < levelTouxiangParent.childCount; i++)
        {
            if(PlayerPrefs.GetInt("unlockTouxiang"+3+"_"+(i+1), 0) != 1)
            {
                levelIndex.Add(i+1);
            }
        }

        List<int> pageList = new List<int>();
        if(goldIndex.Count >= 1)
        {
            pageList.Add(1);
        }
        if(adIndex.Count >= 1)
        {
            pageList.Add(2);
        }
        if(levelIndex.Count >= 1)
        {
            pageList.Add(3);
        }

        if(pageList.Count > 0)
        {
            int randomPage = pageList[Random.Range(0, pageList.Count)];
            if(randomPage == 1)
            {
                var randomIndex = goldIndex[Random.Range(0, goldIndex.Count)];
                UnlockTouxiang(1, randomIndex);
                TreasureManager.Instance.GenerateTouxiang(1, randomIndex, flyPos, selfPos);
            }
            else if(randomPage == 2)
            {
                var randomIndex = adIndex[Random.Range(0, adIndex.Count)];
                UnlockTouxiang(2, randomIndex);
                // UnlockTouxiang leaves the "ad" badge alone, so it is hidden here, as the ad
                // reward handler also does.
                adTouxiangParent.GetChild(randomIndex-1).Find("ad").gameObject.SetActive(false);
                TreasureManager.Instance.GenerateTouxiang(2, randomIndex, flyPos, selfPos);
            }
            else if(randomPage == 3)
            {
                var randomIndex = levelIndex[Random.Range(0, levelIndex.Count)];
                UnlockTouxiang(3, randomIndex);
                TreasureManager.Instance.GenerateTouxiang(3, randomIndex, flyPos, selfPos);
            }
        }
        else
        {
            TipPop.GenerateTip("头像已满", 0.5f);
        }
    }

    /// <summary>
    /// Marks slots 1 to 9 on all four pages as unlocked in PlayerPrefs only. The grid overlays are
    /// not refreshed here.
    /// </summary>
    void UnlockAllTouxiang()
    {
        for(int i = 0; i < 9; i++)
        {
            PlayerPrefs.SetInt("unlockTouxiang"+1+"_"+(i+1), 1);
            PlayerPrefs.SetInt("unlockTouxiang"+2+"_"+(i+1), 1);
            PlayerPrefs.SetInt("unlockTouxiang"+3+"_"+(i+1), 1);
            PlayerPrefs.SetInt("unlockTouxiang"+4+"_"+(i+1), 1);
        }
    }

    /// <summary>
    /// Counts unlock keys for slots 1 to 9 on each of the four pages, giving 0 to 36. It reads
    /// PlayerPrefs directly rather than counting grid children.
    /// </summary>
    public int GetUnlockTouxiangCount()
    {
        int count = 0;
        for(int i = 0; i < 9; i++)
        {
            if(PlayerPrefs.GetInt("unlockTouxiang"+1+"_"+(i+1), 0) == 1)
            {
                count++;
            }
            if(PlayerPrefs.GetInt("unlockTouxiang"+2+"_"+(i+1), 0) == 1)
            {
                count++;
            }
            if(PlayerPrefs.GetInt("unlockTouxiang"+3+"_"+(i+1), 0) == 1)
            {
                count++;
            }
            if(PlayerPrefs.GetInt("unlockTouxiang"+4+"_"+(i+1), 0) == 1)
            {
                count++;
            }
        }
        return count;
    }
}
