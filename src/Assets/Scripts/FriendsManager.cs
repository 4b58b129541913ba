/*
 * Builds and maintains a scrolling list of friend cards from table data loaded by ExcelReader,
 * with unlock and progress state kept in PlayerPrefs under keys built from each friend's name.
 * Init must run once, after Awake has set the singleton; it creates the cards, and UpdateFriends
 * redraws one card from PlayerPrefs and rewires its buttons whenever that state changes. Unlocking
 * by gold, avatar count, level or rewarded ad writes the unlock flag and redraws. Chatting starts
 * a chat level through ChatManager, after which AddIntimacy raises affection. A separate tip shows
 * how many levels remain until the next level-unlocked friend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class FriendsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no guard, so the last FriendsManager to wake is the one other code reaches
    /// through Instance.
    /// </summary>
    static FriendsManager instance;
    public static FriendsManager Instance => instance;

    /// <summary>
    /// Both come from ExcelReader in Init: friendsList gives table order and friendsInfoDic holds
    /// each row by friend name, which every lookup here indexes directly.
    /// </summary>
    Dictionary<string, FriendsInfo> friendsInfoDic;
    List<string> friendsList;

    Transform friendsUi;
    Button backBtn;
    Transform cellParent;
    /// <summary>
    /// Maps friend name to its card; only friends given a card by Init or SettleUnlockFriend are
    /// present, so indexing it for any other name throws.
    /// </summary>
    Dictionary<string, Transform> cellDic;
    Transform levelFriendsUnlockTip;
    [HideInInspector]
    public Transform levelFriendsUnlockTipPoint;

    public GameObject friendCell;
    public Sprite normalBigBg;
    public Sprite finishBigBg;
    public Sprite normalSmallBg;
    public Sprite finishSmallBg;
    /// <summary>
    /// Unlock levels of level-unlocked friends in table order, filled in Init and scanned by
    /// UpdateLevelFriendIndexTip for the first one above the player's level.
    /// </summary>
    List<int> levelFriendsIndexList;
    public AnimationCurve finishEase;
    /// <summary>
    /// Set by SettleUnlockFriend and consumed by the next AddIntimacy call, so the new-friend tag
    /// survives the redraw that call performs.
    /// </summary>
    bool inUnlockLevelFriend;
    [HideInInspector]
    public int levelFriendPage;

    void Awake() 
    {
        instance = this;
    }

    /// <summary>
    /// Must run after ExcelReader has loaded its tables and before the other public methods, since
    /// they all use the dictionaries and cards created here.
    /// </summary>
    public void Init()
    {
        friendsUi = GameObject.Find("Canvas").transform.Find("Friends");
        backBtn = friendsUi.Find("back").GetComponent<Button>();
        cellParent = friendsUi.Find("Scroll View").Find("Viewport").Find("listBg");
        levelFriendsUnlockTip = MainManager.Instance.GetMainTrans("friends").Find("LevelFriendsUnlockTip");

        levelFriendsUnlockTipPoint = GameObject.Find("Canvas").transform.Find("LevelFriendsUnlockTipPoint");

        // Clearing first keeps a repeated Init from stacking a second close handler on the same
        // button.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(()=>
        {
            SettingManager.Instance.ButtonClickHaptic();
            CloseFriends();
        });

        friendsInfoDic = ExcelReader.Instance.friendsInfoDic;
        friendsList = ExcelReader.Instance.friendsList;
        cellDic = new Dictionary<string, Transform>();
        // Unlocked special-unlock and sign-in friends are slotted here by their stored unlock
        // index, so they are added after all regular friends and in unlock order; a stored index
        // of k fills slot k-1 of thirty.
        string[] tempArray = new string[30];
        levelFriendsIndexList = new List<int>();
        // Friends whose unlock value is neither "特殊解锁" nor "签到" always get a card, locked or not;
        // the others get one only once unlocked.
        for(int i=0; i<friendsList.Count; i++)
        {
            string unlockName = friendsInfoDic[friendsList[i]].friendsUnlock;
            if(unlockName != "特殊解锁" && unlockName != "签到")
            {
                AddFriends(friendsList[i]);
                UpdateFriends(friendsList[i]);

                //更新当前关卡附近解锁的关卡好友
                if(unlockName.StartsWith("关卡"))
                {
                    // The level comes after the underscore, so an unlock value ending in _12
                    // records level 12; int.Parse throws if that part is not a number.
                    int level = int.Parse(unlockName.Split('_')[1]);
                    levelFriendsIndexList.Add(level);
                }
            }
            else
            {
                int unlock = PlayerPrefs.GetInt("unlock_"+friendsList[i], 0);
                if(unlock == 1)
                {
                    int index = PlayerPrefs.GetInt("unlockIndex_"+friendsList[i], 1);
                    tempArray[index-1] = friendsList[i];
                }
            }
        }
        // Slots are walked in order and each new card moves to the top, so the friend with the
        // highest unlock index appears first.
        for(int i=0; i<tempArray.Length; i++)
        {
            if(tempArray[i] != null)
            {
                AddFriends(tempArray[i]);
                UpdateFriends(tempArray[i]);
            }
        }

        UpdateLevelFriendIndexTip();
    }

    /// <summary>
    /// Each card is moved to the top of the list, so the last card added shows first;
    /// Dictionary.Add throws if the name already has a card.
    /// </summary>
    Transform AddFriends(string name)
    {
        Transform cell = Instantiate(friendCell, cellParent).transform;
        cell.SetSiblingIndex(0);
        cellDic.Add(name, cell);
        return cell;
    }


    /// <summary>
    /// Redraws one card entirely from PlayerPrefs and the friend's table row: every section is
    /// switched off first, then only the parts for the current state are switched back on, so it
    /// can be called again whenever that state changes. Handlers are cleared before being added so
    /// repeated redraws leave one handler per button.
    /// </summary>
    void UpdateFriends(string name)
    {
        string unlockW = friendsInfoDic[name].friendsUnlock;
        string normalT = friendsInfoDic[name].normalTitle;
        string maxT = friendsInfoDic[name].maxTitle;
        string des = friendsInfoDic[name].description;

        Transform cell = cellDic[name];
        Image bigBg = cell.Find("bg").GetComponent<Image>();
        Image touxiang = cell.Find("touxiang").GetComponent<Image>();
        Text nameText = cell.Find("name").GetComponent<Text>();
        GameObject tag = cell.Find("tag").gameObject;

        Transform unlockContent = cell.Find("unlockContent");
        Transform unlockGold = unlockContent.Find("gold");
        Transform unlockAd = unlockContent.Find("ad");
        Transform unlockIcon = unlockContent.Find("icon");
        Transform unlockLevel = unlockContent.Find("level");
        Text unlockGoldCount = unlockGold.Find("content").GetComponent<Text>();
        Text unlockIconCount = unlockIcon.Find("content").GetComponent<Text>();
        Text unlockLevelCount = unlockIcon.Find("content").GetComponent<Text>();

        Transform content = cell.Find("content");
        GameObject normalContent = content.Find("normalContent").gameObject;
        GameObject adContent = content.Find("adContent").gameObject;
        Image smallBg = content.Find("bg").GetComponent<Image>();
        Text intimacy = content.Find("count").GetComponent<Text>();

        Button unlock = cell.Find("btn").Find("unlock").GetComponent<Button>();
        Button chat = cell.Find("btn").Find("chat").GetComponent<Button>();
        GameObject finish = cell.Find("btn").Find("finish").gameObject;
        
        bigBg.sprite = normalBigBg;
        smallBg.sprite = normalSmallBg;
        // Intimacy of 100 or more marks a finished friend; AddIntimacy tops it up to exactly 100
        // on the last level.
        bool isUnlock = PlayerPrefs.GetInt("unlock_"+name, 0) == 1;
        int intimacyNum = PlayerPrefs.GetInt("intimacy_"+name, 0);
        bool finishLevel = intimacyNum >= 100;
        
        touxiang.sprite = TouxiangManager.Instance.GetTouxiangSprite(name);
        tag.SetActive(false);
        unlockContent.gameObject.SetActive(false);
        content.gameObject.SetActive(false);
        unlock.gameObject.SetActive(false);
        chat.gameObject.SetActive(false);
        finish.SetActive(false);
        if(isUnlock)
        {
            if(finishLevel)
            {
                bigBg.sprite = finishBigBg;
                smallBg.sprite = finishSmallBg;
                nameText.text = name+"<size=25><color=#9f9a95>"+"("+maxT+")"+"</color></size>";
                finish.SetActive(true);
            }
            else
            {
                nameText.text = name+"<size=25><color=#9f9a95>"+"("+normalT+")"+"</color></size>";
                chat.gameObject.SetActive(true);
            }
            content.gameObject.SetActive(true);
            adContent.gameObject.SetActive(false);
            normalContent.gameObject.SetActive(false);
            chat.transform.Find("ad").gameObject.SetActive(false);
            chat.transform.Find("normal").gameObject.SetActive(false);
            // Special-unlock and ad-unlock friends stay behind a rewarded ad even after unlocking:
            // each chat starts an ad, and only its reward callback enters the level.
            if(unlockW == "特殊解锁" || unlockW == "广告解锁")
            {
                adContent.SetActive(true);
                chat.transform.Find("ad").gameObject.SetActive(true);
                chat.onClick.RemoveAllListeners();
                chat.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    TTADManager.Instance.AdButtonClick(1, "好友列表广告聊天", "-1");
                    if(TTADManager.Instance.couldShow)
                    {
                        TTADManager.Instance.AdShow(1, "好友列表广告聊天", "-1");
                        TTADManager.Instance.AutoShowReward();
                        TTADManager.Instance.CheckRewardEvent();
                        TTADManager.Instance.RewardFinish += ()=>
                        {
                            TTADManager.Instance.AdShowEnd(1, "好友列表广告聊天", "", "success");
                            EnterFriendsLevel(name);
                            HideFriends();
                        };
                        // When the stored noAd value is 2, CheatRewardFinish is called straight
                        // after showing the ad.
                        if (PlayerPrefs.GetInt("noAd", 1) == 2)
                        {
                            TTADManager.Instance.CheatRewardFinish();
                        }
                    }
                    else
                    {
                        TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                    }
                });
            }
            else
            {
                normalContent.SetActive(true);
                chat.transform.Find("normal").gameObject.SetActive(true);
                chat.onClick.RemoveAllListeners();
                chat.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    EnterFriendsLevel(name);
                    HideFriends();
                });
            }
            
            intimacy.text = intimacyNum.ToString();
            // A finished friend shows its intimacy count but neither chat hint.
            if(finishLevel)
            {
                normalContent.SetActive(false);
                adContent.SetActive(false);
            }
        }  
        else
        {
            nameText.text = name;
            unlockContent.gameObject.SetActive(true);
            unlockAd.gameObject.SetActive(false);
            unlockGold.gameObject.SetActive(false);
            unlockIcon.gameObject.SetActive(false);
            unlock.gameObject.SetActive(true);
            unlock.transform.Find("gold").gameObject.SetActive(false);
            unlock.transform.Find("ad").gameObject.SetActive(false);
            unlock.transform.Find("icon").gameObject.SetActive(false);
            string unlockWay = friendsInfoDic[name].friendsUnlock;
            // Locked special-unlock and sign-in friends have no unlock button route in this list,
            // so their card is hidden.
            if(unlockWay == "特殊解锁"|| unlockWay == "签到")
            {
                cell.gameObject.SetActive(false);
            }
            else if(unlockWay == "广告解锁")
            {
                unlockAd.gameObject.SetActive(true);
                unlock.transform.Find("ad").gameObject.SetActive(true);
                unlock.onClick.RemoveAllListeners();
                unlock.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    TTADManager.Instance.AdButtonClick(1, "解锁广告好友", "-1");
                    if(TTADManager.Instance.couldShow)
                    {
                        TTADManager.Instance.AdShow(1, "解锁广告好友", "-1");
                        TTADManager.Instance.AutoShowReward();
                        TTADManager.Instance.CheckRewardEvent();
                        TTADManager.Instance.RewardFinish += ()=>
                        {
                            TTADManager.Instance.AdShowEnd(1, "解锁广告好友", "", "success");
                            UnlockFriends(name);
                            EnterFriendsLevel(name);
                            HideFriends();
                        };
                        if (PlayerPrefs.GetInt("noAd", 1) == 2)
                        {
                            TTADManager.Instance.CheatRewardFinish();
                        }
                    }
                    else
                    {
                        TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                    }
                });
            }
            else if(unlockWay.StartsWith("icon"))
            {
                // The avatar count is read once here, so both the button state and the click check
                // use the count from the last redraw; UpdateTouxiangFriend redraws these cards
                // when the list opens. For icon_5 with 3 avatars unlocked the button shows 3/5 and
                // is disabled.
                int iconCount = int.Parse(unlockWay.Split('_')[1]);
                unlockIcon.gameObject.SetActive(true);
                unlockIconCount.text = "解锁"+iconCount+"个头像即可成为好友";
                unlock.transform.Find("icon").gameObject.SetActive(true);
                int unlockTouxiangCount = TouxiangManager.Instance.GetUnlockTouxiangCount();
                unlock.transform.Find("icon").GetComponent<Text>().text = unlockTouxiangCount+"/"+iconCount;
                unlock.interactable = unlockTouxiangCount >= iconCount;
                unlock.onClick.RemoveAllListeners();
                unlock.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    if(unlockTouxiangCount >= iconCount)
                    {
                        UnlockFriends(name);
                        TipPop.GenerateTip("添加好友成功!", 0.5f);
                    }
                    else
                    {
                        TipPop.GenerateTip("头像数量不足", 0.5f);
                    }
                });
            }
            else if(unlockWay.StartsWith("关卡"))
            {
                // Remaining levels are the unlock level minus the saved level: unlock at 10 with
                // level 7 shows 3; at level 10 or beyond the text switches to the new-friend
                // message and the button enables. The level is captured here, and
                // UpdateLevelFriends redraws on open.
                int levelCount = int.Parse(unlockWay.Split('_')[1]);
                int curLevel = PlayerPrefs.GetInt("level", 1);
                unlockIcon.gameObject.SetActive(true);
                unlockIconCount.text = "再通过"+(levelCount-curLevel)+"关即可成为好友";
                if(levelCount-curLevel <= 0)
                {
                    unlockIconCount.text = "你有新的好友";
                }
                unlock.transform.Find("level").gameObject.SetActive(true);
                unlock.transform.Find("level").GetComponent<Text>().text = curLevel+"/"+levelCount;
                unlock.interactable = curLevel >= levelCount;
                unlock.onClick.RemoveAllListeners();
                unlock.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    if(curLevel >= levelCount)
                    {
                        UnlockFriends(name);
                        TipPop.GenerateTip("添加好友成功!", 0.5f);
                    }
                    else
                    {
                        TipPop.GenerateTip("未达到指定关卡", 0.5f);
                    }
                });
            }
            else
            {
                // Any other unlock value is treated as a gold price, so it must be a plain integer
                // or int.Parse throws during the redraw.
                unlockGold.gameObject.SetActive(true);
                unlockGoldCount.text = "只需"+unlockWay+"即可成为好友";
                unlock.transform.Find("gold").gameObject.SetActive(true);
                int price = int.Parse(unlockWay);
                unlock.onClick.RemoveAllListeners();
                unlock.onClick.AddListener(()=>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    // UseMoney reports whether the player could pay; only then is the friend
                    // unlocked.
                    if(MoneyManager.Instance.UseMoney(price))
                    {
                        UnlockFriends(name);
                        TipPop.GenerateTip("添加好友成功!", 0.5f);
                    }   
                    else
                    {
                        TipPop.GenerateTip("金币不足", 0.5f);
                    }
                });
            } 
        }
    }

    /// <summary>
    /// Persists the flag before redrawing because UpdateFriends reads it back from PlayerPrefs; the
    /// friend must already have a card.
    /// </summary>
    public void UnlockFriends(string name)
    {
        PlayerPrefs.SetInt("unlock_"+name, 1);
        UpdateFriends(name);
    }

    /// <summary>
    /// Hands the name to ChatManager to start that friend's chat level; each caller here hides the
    /// list right after.
    /// </summary>
    void EnterFriendsLevel(string name)
    {
        ChatManager.Instance.StartGame_Friends(name);
    }


    /// <summary>
    /// Opening from the main screen hides the main view and redraws avatar and level cards, whose
    /// unlock progress depends on values that change outside this list.
    /// </summary>
    public void OpenFriends()
    {
        friendsUi.gameObject.SetActive(true);
        MainManager.Instance.HideMain();
        MoneyManager.Instance.UpdateMoney();
        ShowGuide();
        UpdateTouxiangFriend();
        UpdateLevelFriends();
    }

    void ShowGuide()
    {
        // Runs once: the second flag is set before anything else, so the guide does not repeat
        // even if the player leaves without pressing the button. It expects a card for a fixed
        // friend key, and indexing cellDic throws if that friend has none.
        if (PlayerPrefs.GetInt("FriendsGuide1", 0) == 1 && PlayerPrefs.GetInt("FriendsGuide2", 0) == 0)
        {
            PlayerPrefs.SetInt("FriendsGuide2", 1);
            Transform cell = cellDic["冰冰"];
            GuideManager.Instance.ShowGuide(cell.Find("guideMask").GetComponent<RectTransform>(), "");
            cell.Find("btn").Find("guide").gameObject.SetActive(true);
            cell.Find("guideMask").gameObject.SetActive(true);
            var btn = cell.Find("guideMask").Find("Button").GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(()=>{
                SettingManager.Instance.ButtonClickHaptic();
                UnlockFriends("冰冰");
                EnterFriendsLevel("冰冰");
                HideFriends();
                cell.Find("btn").Find("guide").gameObject.SetActive(false);
                cell.Find("guideMask").gameObject.SetActive(false);
            });
        }
    }

    void CloseFriends()
    {
        // The list is hidden and the main view restored only inside the callback passed to
        // ShowMask.
        MainManager.Instance.ShowMask(()=>
        {
            friendsUi.gameObject.SetActive(false);
            MainManager.Instance.ShowMain();
        });
    }


    //游戏页面的相关调用
    public void ShowFriends()
    {
        // Unlike OpenFriends, this leaves the main view alone and does not redraw avatar or level
        // cards.
        friendsUi.gameObject.SetActive(true);
        MoneyManager.Instance.UpdateMoney();
    }

    void HideFriends()
    {
        friendsUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each call advances the friend's saved level by one and adds a truncated share of 100
    /// intimacy; on the final level it adds whatever remains to reach exactly 100 and pays 100
    /// gold. With three targets, calls at levels 1 and 2 add 33 each for 66, and the call at level
    /// 3 adds 34 for 100.
    /// </summary>
    public void AddIntimacy(string name)    //选择好友后调用
    {
        int intimacyNum = PlayerPrefs.GetInt("intimacy_"+name, 0);
        int curLevel = PlayerPrefs.GetInt("level_"+name, 1);
        int maxLevel = friendsInfoDic[name].target.Length;
        int add = (int)((1f/maxLevel)*100);
        if(curLevel >= maxLevel)
        {
            add = 100-intimacyNum;
            // The finish badge grows from zero along finishEase while gold flies from the avatar.
            Transform finish = cellDic[name].Find("btn").Find("finish");
            finish.localScale = Vector3.zero;
            finish.DOScale(1f, 1f).SetEase(finishEase);
            FlyGold.Instance.GenerateGold(cellDic[name].Find("touxiang"), 100);
            MoneyManager.Instance.GetMoney(100);
        }
        PlayerPrefs.SetInt("intimacy_" + name, intimacyNum+add);
        Transform intimacyTrans = cellDic[name].Find("content").Find("intimacy");
        // A copy of the hidden intimacy label floats 50 units up over 2 seconds, fades in the last
        // 0.3 seconds and is destroyed, leaving the template untouched.
        Transform tempPop = Instantiate(intimacyTrans.gameObject, intimacyTrans.parent).transform;
        tempPop.gameObject.SetActive(true);
        tempPop.GetComponent<Text>().text = "好感度+"+add;
        tempPop.DOLocalMove(tempPop.localPosition+Vector3.up*50, 2f);
        tempPop.GetComponent<Text>().DOFade(0f,0.3f).SetDelay(1.7f).OnComplete(()=>
        {
            Destroy(tempPop.gameObject);
        });


        PlayerPrefs.SetInt("level_" + name, curLevel+1);
        UpdateFriends(name);

        // UpdateFriends just hid the tag, so it is turned back on here for a friend granted
        // through SettleUnlockFriend.
        if(inUnlockLevelFriend)
        {
            inUnlockLevelFriend = false;
            cellDic[name].Find("tag").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Picks the next level friend in rotation: special-unlock friends first, then ad-unlock ones,
    /// each in table order. From the saved index it skips friends at 100 intimacy, returns an empty
    /// string if all are finished or there are none, and saves the position after the chosen one,
    /// wrapping to 0. With three friends, saved index 1 and friend 1 finished, it returns friend 2
    /// and saves 0.
    /// </summary>
    public string GetLevelFriends()
    {
        List<string> advFriends = new List<string>();
        List<string> levelFriends = new List<string>();
        List<string> levelFriendArray = new List<string>();
        for(int i=0; i<friendsList.Count; i++)
        {
            string unlockWay = friendsInfoDic[friendsList[i]].friendsUnlock;
            if(unlockWay == "特殊解锁")
            {
                advFriends.Add(friendsList[i]);
            }
            else if(unlockWay == "广告解锁")
            {
                levelFriends.Add(friendsList[i]);
            }
        }
        for(int i=0; i<advFriends.Count; i++)
        {
            levelFriendArray.Add(advFriends[i]);
        }
        for(int i=0; i<levelFriends.Count; i++)
        {
            levelFriendArray.Add(levelFriends[i]);
        }

        int index = PlayerPrefs.GetInt("levelFriendsIndex", 0);
        
        int count = 0;
        while(count < levelFriendArray.Count)
        {
            int intimacyNum = PlayerPrefs.GetInt("intimacy_"+levelFriendArray[index], 0);
            if(intimacyNum < 100)
            {
                break;
            }
            count += 1;
            index += 1;
            if(index >= levelFriendArray.Count)
            {
                index = 0;
            }
        }
        if(count >= levelFriendArray.Count)
        {
            return "";
        }
        if(index >= (levelFriendArray.Count-1))
        {
            PlayerPrefs.SetInt("levelFriendsIndex", 0);
        }
        else
        {
            PlayerPrefs.SetInt("levelFriendsIndex", index+1);
        }

        return levelFriendArray[index];
    }


    /// <summary>
    /// Returns the raw unlock value from the table, such as a gold price or a level rule; an
    /// unknown name throws.
    /// </summary>
    public string CheckUnlockWay(string name)
    {
        return friendsInfoDic[name].friendsUnlock;
    }

    /// <summary>
    /// Grants a friend only while its flag is still 0 and gives it a new tagged card at the top;
    /// the name must not already have a card, because AddFriends adds it to cellDic.
    /// </summary>
    public void SettleUnlockFriend(string name)
    {
        if(PlayerPrefs.GetInt("unlock_"+name, 0) == 0)
        {
            PlayerPrefs.SetInt("unlock_"+name, 1);
            Transform toCell = AddFriends(name);
            UpdateFriends(name);
            toCell.Find("tag").gameObject.SetActive(true);
            inUnlockLevelFriend = true;
        }
    }

    /// <summary>
    /// Marks every friend unlocked with unlock indexes 1, 2, 3 and so on in table order, which Init
    /// uses to slot special and sign-in friends.
    /// </summary>
    void UnlockAllFriends()
    {
        friendsList = ExcelReader.Instance.friendsList;
        for(int i=0; i<friendsList.Count; i++)
        {
            PlayerPrefs.SetInt("unlock_"+friendsList[i], 1);
            PlayerPrefs.SetInt("unlockIndex_"+friendsList[i], i+1);
        }
    }


    /// <summary>
    /// Redraws only locked avatar-unlock cards so their count and button state match the current
    /// avatar total.
    /// </summary>
    public void UpdateTouxiangFriend()
    {
        for(int i=0; i<friendsList.Count; i++)
        {
            string unlockWay = friendsInfoDic[friendsList[i]].friendsUnlock;
            if(unlockWay.StartsWith("icon"))
            {
                if(PlayerPrefs.GetInt("unlock_"+friendsList[i], 0) == 0)
                {
                    UpdateFriends(friendsList[i]);
                }
            }
        }
    }

    /// <summary>
    /// Finds the first unlock level, in table order, above the saved level. With none it hides both
    /// tips and leaves levelFriendPage at -1. Otherwise it writes the remaining count into both
    /// tips, attaches the point tip 85 units above map point unlockIndex-1, and sets the page to
    /// unlockIndex/11+1, so level 25 gives page 3.
    /// </summary>
    public void UpdateLevelFriendIndexTip()
    {
        int unlockIndex = -1;
        levelFriendPage = -1;
        int level = PlayerPrefs.GetInt("level", 1);
        for(int i=0; i<levelFriendsIndexList.Count; i++)
        {
            if(level < levelFriendsIndexList[i])
            {
                unlockIndex = levelFriendsIndexList[i];
                break;
            }
        }
        if(unlockIndex == -1)
        {
            levelFriendsUnlockTipPoint.gameObject.SetActive(false);
            levelFriendsUnlockTip.gameObject.SetActive(false);
            return;
        }
        string tipContent = "再过"+(unlockIndex-level)+"关后解锁新好友";
        levelFriendsUnlockTipPoint.GetComponentInChildren<Text>().text = tipContent;
        levelFriendsUnlockTip.GetComponentInChildren<Text>().text = tipContent;
        levelFriendsUnlockTipPoint.SetParent(MainManager.Instance.GetPointChild(unlockIndex-1));
        levelFriendsUnlockTipPoint.localPosition = new Vector3(0,85,0);

        levelFriendPage = (unlockIndex/11)+1;
    }

    /// <summary>
    /// point chooses the map-point tip over the list tip; anima crossfades from the other over half
    /// a second with both left active, while without it the other is switched off. Alphas are reset
    /// to 1 first so an earlier fade does not leave the chosen tip invisible.
    /// </summary>
    public void ShowLevelFriendIndexTip(bool point, bool anima)
    {
        if(levelFriendPage == -1)
        {
            return;
        }
        Image pointBg = levelFriendsUnlockTipPoint.GetComponent<Image>();
        Text pointTx = levelFriendsUnlockTipPoint.GetComponentInChildren<Text>();
        Image tipBg = levelFriendsUnlockTip.GetComponent<Image>();
        Text tipTx = levelFriendsUnlockTip.GetComponentInChildren<Text>();
        pointBg.color = new Color(1,1,1,1);
        pointTx.color = new Color(pointTx.color.r,pointTx.color.g,pointTx.color.b,1);
        tipBg.color = new Color(1,1,1,1);
        tipTx.color = new Color(pointTx.color.r,pointTx.color.g,pointTx.color.b,1);
        if(point)
        {
            if(anima)
            {
                levelFriendsUnlockTipPoint.gameObject.SetActive(true);
                levelFriendsUnlockTip.gameObject.SetActive(true);
                pointBg.color = new Color(1,1,1,0);
                pointTx.color = new Color(pointTx.color.r,pointTx.color.g,pointTx.color.b,0);
                pointBg.DOFade(1,0.5f);
                pointTx.DOFade(1,0.5f);
                tipBg.DOFade(0,0.5f);
                tipTx.DOFade(0,0.5f);
            }
            else
            {
                levelFriendsUnlockTipPoint.gameObject.SetActive(true);
                levelFriendsUnlockTip.gameObject.SetActive(false);
            }
        }
        else
        {
            if(anima)
            {
                levelFriendsUnlockTipPoint.gameObject.SetActive(true);
                levelFriendsUnlockTip.gameObject.SetActive(true);
                tipBg.color = new Color(1,1,1,0);
                tipTx.color = new Color(pointTx.color.r,pointTx.color.g,pointTx.color.b,0);
                tipBg.DOFade(1,0.5f);
                tipTx.DOFade(1,0.5f);
                pointBg.DOFade(0,0.5f);
                pointTx.DOFade(0,0.5f);
            }
            else
            {
                levelFriendsUnlockTipPoint.gameObject.SetActive(false);
                levelFriendsUnlockTip.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Redraws every level-unlock card because locked ones keep the saved level read at their last
    /// redraw.
    /// </summary>
    void UpdateLevelFriends()
    {
        for(int i=0; i<friendsList.Count; i++)
        {
            if(friendsInfoDic[friendsList[i]].friendsUnlock.StartsWith("关卡"))
            {
                UpdateFriends(friendsList[i]);
            }
        }
    }
}
