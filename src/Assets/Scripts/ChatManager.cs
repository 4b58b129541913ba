/*
 * Runs a branching chat level. A Start method picks the content: the main story, a Valentine
 * level, a friend's chat, or a replay of a given level. It fades in a cloned chat screen and
 * starts WomanTalk, which posts the current tree node's incoming messages one by one and then
 * calls ShowSelect. Each choice button posts the player's line, moves curNode two levels down the
 * tree and restarts WomanTalk, until a fail or success marker ends the level with a banner and a
 * settlement step. Node strings carry markers split on '_' (fail, success, photoN, lie, same). The
 * Init* and Person* methods share curLevelChatHeight, chatContentSizeLimit and
 * contentRectBaseHeight to stack bubbles and grow the scroll content. Init must run before any
 * Start method, because it fills the transforms those methods use.
 */
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;



/// <summary>
/// Scene singleton: Instance is only assigned in Awake, so it reads null for any caller that runs
/// before this component has woken.
/// </summary>
public class ChatManager : MonoBehaviour
{
    private static ChatManager instance;
    public static ChatManager Instance
    {
        get
        {
            return instance;
        }
    }
    /// <summary>
    /// Bubble prefabs for the other side's text, the player's text and the other side's photo; each
    /// is cloned under chatParent per message.
    /// </summary>
    public GameObject cellLeft;
    public GameObject cellRight;
    public GameObject cellPhoto;
    /// <summary>
    /// photos and blurPhotos are parallel arrays indexed by the number after "photo" minus one, so
    /// "photo1" uses element 0 of both.
    /// </summary>
    public Sprite[] photos;
    public Sprite[] blurPhotos;

    /// <summary>
    /// Prefab for the whole chat screen; Init clones it under Canvas/Chat and keeps the clone in
    /// chat.
    /// </summary>
    public GameObject chatGo;
    Transform chat;

    Text personName;
    GameObject womanLoading;

    /// <summary>
    /// Per-level tables copied from ExcelReader in Init, indexed by level minus one.
    /// </summary>
    private string[] levelPersonName;
    private string[] levelTarget;
    private Tree.LinkBiTree<string>[] levelContent;

    private string [] levelPersonNameValentine;
    private string [] levelTargetValentine;
    private Tree.LinkBiTree<string>[] levelContentValentine;

    /// <summary>
    /// curNode's Data holds the next incoming messages; its LeftChild and RightChild hold the
    /// player's option texts, and each option's LeftChild holds the reply that follows it.
    /// </summary>
    private Tree.LinkBiTree<string> curLevelContent;
    private Tree.Node<string> curNode;

    Transform targetTrans;
    Transform targetTransFail;
    Transform targetTransSuccess;

    Transform selectParent;
    Transform selectLeft;
    Transform selectRight;
    Transform selectMid;

    Transform loadPage;

    /// <summary>
    /// The bubble parent; chatParent.parent is the scroll Content rect that gets resized, and
    /// chatParent.parent.parent is the scroll view rect that the end banners enlarge.
    /// </summary>
    Transform chatParent;
    /// <summary>
    /// Lowest local y a bubble can reach before the Content must grow; recomputed per level from
    /// the static baseline and the aspect adjustment.
    /// </summary>
    float chatContentSizeLimit = -338;
    float chatContentSizeLimitStatic = -338;

    /// <summary>
    /// Local y where the next bubble is placed; reset to 547 per level and lowered by each bubble's
    /// height plus a gap.
    /// </summary>
    int curLevelChatHeight;

    /// <summary>
    /// Content height for the current level before any overflow growth; 946.4 plus the aspect
    /// adjustment.
    /// </summary>
    float contentRectBaseHeight = 946.4f;
    string curChatFriendsName = "";

    string targetName;
    string selfName;
    /// <summary>
    /// The alert marker on the most recent player bubble; CheckFailReason switches it on. It is
    /// only called after a player bubble has been posted, so this is set by then.
    /// </summary>
    GameObject alertPoint;

    public AnimationCurve barEase;

    /// <summary>
    /// One of mainLevel, valentineLevel, friendsLevel, restartLevel or restartLevelValentine; it
    /// picks the player's avatar and the settlement path, and it is sent to TTADManager.
    /// </summary>
    public string chatType;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Builds a fresh chat screen and wires its header buttons; it must run before any Start method
    /// because every later lookup goes through the transforms found here.
    /// </summary>
    public void Init()
    {
        // After a failed main or Valentine level, inFail keeps tempLevel, so a random level picked
        // for a player past the last level is replayed instead of re-rolled.
        if (!inFail)
        {
            tempLevel = -1;
        }
        levelPersonName = ExcelReader.Instance.LevelPersonName;
        levelTarget = ExcelReader.Instance.levelTarget;
        levelContent = ExcelReader.Instance.levelContent;

        levelPersonNameValentine = ExcelReader.Instance.LevelPersonNameValentine;
        levelTargetValentine = ExcelReader.Instance.levelTargetValentine;
        levelContentValentine = ExcelReader.Instance.levelContentValentine;

        // Finds the Canvas/Chat container and replaces chat with a clone of chatGo inside it;
        // ClearChat later destroys only that clone, and the container stays.
        chat = GameObject.Find("Canvas").transform.Find("Chat");
        chat = Instantiate(chatGo, chat).transform;

        // Tall screens with a height/width ratio within 0.1 of 2.16 or 2.33, such as 1080x2340
        // (about 2.167), shift the name bar and scroll view down by 3% of the screen resolution
        // height.
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            chat.Find("nameBg").localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0);
            chat.Find("Scroll View").localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0);
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            chat.Find("nameBg").localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0);
            chat.Find("Scroll View").localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0);
        }

        chatParent = chat.Find("Scroll View").Find("Viewport").Find("Content").Find("ChatContent");
        personName = chat.Find("nameBg").Find("name").GetComponent<Text>();
        womanLoading = chat.Find("nameBg").Find("loading").gameObject;

        targetTrans = chat.Find("target");
        targetTransFail = chat.Find("targetFail");
        targetTransSuccess = chat.Find("targetSuccess");

        selectParent = chat.Find("Select");
        selectLeft = selectParent.Find("Select1");
        selectRight = selectParent.Find("Select2");
        selectMid = selectParent.Find("Select3");
        loadPage = chat.Find("Load");

        Button back = chat.Find("nameBg").Find("back").GetComponent<Button>();
        Button setting = chat.Find("nameBg").Find("setting").GetComponent<Button>();

        back.onClick.RemoveAllListeners();
        // Back button: behind the mask it stops pending talk and delay coroutines, rebuilds the
        // main UI and a fresh chat, then shows the main screen.
        back.onClick.AddListener(() =>
        {
            SettingManager.Instance.ButtonClickHaptic();
            MainManager.Instance.ShowMask(() =>
            {
                StopAllCoroutines();
                MainManager.Instance.InitUi();
                ReInit();
                MainManager.Instance.ShowMain();
            });
            
            // The flag is cleared before the refund, so one level can give back at most one
            // level's power.
            if (MainManager.Instance.couldReturnPower)
            {
                MainManager.Instance.couldReturnPower = false;
                PowerManager.Instance.GetPower(PowerManager.powerPerLevel);
            }
        });

        setting.onClick.RemoveAllListeners();
        setting.onClick.AddListener(() =>
        {
            SettingManager.Instance.OpenSetting();
            SettingManager.Instance.ButtonClickHaptic();
        });

        // A new screen starts with no photo pending, so the first choice shows no ad gate.
        inViewPhoto = false;
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the old clone still exists while Init
    /// builds the new one.
    /// </summary>
    public void ReInit()
    {
        ClearChat();
        Init();
    }

    public void ClearChat()
    {
        if (chat != null)
        {
            Destroy(chat.gameObject);
        }
    }

    /// <summary>
    /// ShowLoad's fade runs on tween callbacks, so chatType is already set when WomanTalk and any
    /// settlement read it.
    /// </summary>
    public void StartGame()
    {
        ShowLoad();

        chatType = "mainLevel";

        TTADManager.Instance.StartPlay(chatType, "");

    }

    public void StartGameValentine()
    {
        ShowLoadValentine();

        chatType = "valentineLevel";
        
        TTADManager.Instance.StartPlay(chatType, "");
    }

    /// <summary>
    /// The friend's name is stored for the settlement calls and also chooses the friend's own level
    /// counter and content.
    /// </summary>
    public void StartGame_Friends(string name)
    {
        curChatFriendsName = name;
        ShowLoadFriends(name);

        chatType = "friendsLevel";

        TTADManager.Instance.StartPlay(chatType, name);
    }

    /// <summary>
    /// level is 1-based and is passed through to the restart content and target lookups unchanged.
    /// </summary>
    public void StartGame_Restart(int level)
    {
        ShowLoadRestart(level);

        chatType = "restartLevel";

        TTADManager.Instance.StartPlay(chatType, "");
    }

    public void ValentineGame_Restart(int level)
    {
        ShowLoadRestartValentine(level);

        chatType = "restartLevelValentine";

        TTADManager.Instance.StartPlay(chatType, "");
    }

    /// <summary>
    /// Plays one of three banners: the success banner with confetti, the fail banner (for type fail
    /// or dead), or the goal banner for anything else. In each, the parts drop in from 750 units
    /// above with staggered delays (0, .1, .2, .3 s, plus .25 s for the second success icon). When
    /// the title lands at 1.1 s, every part fades out over 0.9 s after a 0.6 s wait, so the title
    /// fade ends at about 2.6 s. The title's fade callback hides the banner.
    /// </summary>
    private void BarAnima(string target, string type)
    {
        if (type == "success")
        {
            AudioManager.Instance.PlayAudio("win");
            targetTransSuccess.gameObject.SetActive(true);
            Transform mid = targetTransSuccess.Find("mid");
            Text targetText = targetTransSuccess.Find("targetText").GetComponent<Text>();
            Text title = targetTransSuccess.Find("title").GetComponent<Text>();
            Image icon1 = targetTransSuccess.Find("anima").Find("icon1").GetComponent<Image>();
            Image icon2 = targetTransSuccess.Find("anima").Find("icon2").GetComponent<Image>();
            Transform colors = targetTransSuccess.Find("anima").Find("color");
            colors.gameObject.SetActive(false);

            float showTime = .8f;
            float outTime = .9f;
            float showTime_ = .6f;

            // A tween that scales colors to its own scale only serves as a 0.25 s timer before the
            // confetti is shown.
            colors.DOScale(colors.localScale, showTime - .55f).OnComplete(() =>
            {
                colors.gameObject.SetActive(true);

                for (int i = 0; i < colors.childCount; i++)
                {
                    // Each confetti piece flies out from the centre to its layout position, fades
                    // over 2 s and spins by a random -600 to 600 degrees.
                    colors.GetChild(i).DOLocalMove(Vector3.zero, 2f).From().SetEase(Ease.OutCirc);
                    colors.GetChild(i).GetComponent<Image>().DOFade(0, 2f);
                    colors.GetChild(i).DOLocalRotate(colors.GetChild(i).localEulerAngles + new Vector3(0, 0, Random.Range(-600, 600)), 2);
                }

            });


            mid.DOLocalMove(mid.localPosition + Vector3.up * 750, showTime).From().SetEase(barEase);
            targetText.transform.DOLocalMove(targetText.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.1f).SetEase(barEase);
            icon1.transform.DOLocalMove(icon1.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.2f).SetEase(barEase);
            icon2.transform.DOLocalMove(icon2.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.25f).SetEase(barEase);
            title.transform.DOLocalMove(title.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.3f).SetEase(barEase).OnComplete(() =>
            {
                // Each fade-out is followed by a quick fade back to alpha 1, so the hidden banner
                // is opaque again the next time it is shown.
                title.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    title.GetComponent<Text>().DOFade(1, 0.1f);
                    targetTransSuccess.gameObject.SetActive(false);
                });
                mid.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    mid.GetComponent<Image>().DOFade(1, 0.1f);
                });
                icon1.DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    icon1.DOFade(1, 0.1f);
                });
                icon2.DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    icon2.DOFade(1, 0.1f);
                });
                targetText.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    targetText.GetComponent<Text>().DOFade(1, 0.1f);
                });
            });

            // The plain marker "success" is replaced by a fixed win text; any other reason string,
            // for example "x" from "success_x", is shown as written.
            if (target == "success")
            {
                targetText.text = "你赢了";
            }
            else
            {
                targetText.text = target;
            }
        }
        else if (type == "fail" || type == "dead")
        {
            AudioManager.Instance.PlayAudio("fail");
            targetTransFail.gameObject.SetActive(true);
            Transform mid = targetTransFail.Find("mid");
            Text targetText = targetTransFail.Find("targetText").GetComponent<Text>();
            Text title = targetTransFail.Find("title").GetComponent<Text>();
            Image icon = targetTransFail.Find("icon").GetComponent<Image>();

            float showTime = .8f;
            float outTime = .9f;
            float showTime_ = .6f;

            mid.DOLocalMove(mid.localPosition + Vector3.up * 750, showTime).From().SetEase(barEase);
            targetText.transform.DOLocalMove(targetText.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.1f).SetEase(barEase);
            icon.transform.DOLocalMove(icon.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.2f).SetEase(barEase);
            title.transform.DOLocalMove(title.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.3f).SetEase(barEase).OnComplete(() =>
            {
                title.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    title.GetComponent<Text>().DOFade(1, 0.1f);
                    targetTransFail.gameObject.SetActive(false);
                });
                mid.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    mid.GetComponent<Image>().DOFade(1, 0.1f);
                });
                icon.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    icon.GetComponent<Image>().DOFade(1, 0.1f);
                });
                targetText.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    targetText.GetComponent<Text>().DOFade(1, 0.1f);
                });
            });

            // fail and dead map to fixed texts; ShowFail always passes type "fail", so its
            // argument arrives here as target.
            if (target == "fail")
            {
                targetText.text = "你输了";
            }
            else if (target == "dead")
            {
                targetText.text = "聊天聊死了";
            }
            else
            {
                targetText.text = target;
            }
        }
        else
        {
            targetTrans.gameObject.SetActive(true);
            Transform mid = targetTrans.Find("mid");
            Text targetText = targetTrans.Find("targetText").GetComponent<Text>();
            Text title = targetTrans.Find("title").GetComponent<Text>();
            Image icon = targetTrans.Find("!").GetComponent<Image>();

            float showTime = .8f;
            float outTime = .9f;
            float showTime_ = .6f;

            mid.DOLocalMove(mid.localPosition + Vector3.up * 750, showTime).From().SetEase(barEase);
            targetText.transform.DOLocalMove(targetText.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.1f).SetEase(barEase);
            icon.transform.DOLocalMove(icon.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.2f).SetEase(barEase);
            title.transform.DOLocalMove(title.transform.localPosition + Vector3.up * 750, showTime).From().SetDelay(.3f).SetEase(barEase).OnComplete(() =>
            {
                title.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    title.GetComponent<Text>().DOFade(1, 0.1f);
                    targetTrans.gameObject.SetActive(false);
                });
                mid.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    mid.GetComponent<Image>().DOFade(1, 0.1f);
                });
                icon.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    icon.GetComponent<Image>().DOFade(1, 0.1f);
                });
                targetText.GetComponent<Text>().DOFade(0, outTime).SetDelay(showTime_).OnComplete(() =>
                {
                    targetText.GetComponent<Text>().DOFade(1, 0.1f);
                });
            });
            // The goal banner shows target when called with type "target" (from the load methods);
            // for any other type the type string itself replaces the text.
            targetText.text = target;

            if (type != "target")
            {
                targetText.text = type;
            }
        }
    }


    /// <summary>
    /// Shows the choice panel for curNode. With no RightChild, one middle button uses LeftChild;
    /// otherwise left and right buttons use both children. Every handler posts the chosen line as a
    /// player bubble and steps curNode to the reply node two levels down. A fail marker in that
    /// reply ends the level; otherwise WomanTalk continues after 1 s.
    /// </summary>
    private void ShowSelect()
    {
        bool isLast = false;
        if (curNode.RightChild == null)
        {
            isLast = true;
        }

        selectParent.gameObject.SetActive(true);
        Button leftButton = selectLeft.Find("btn").GetComponent<Button>();
        Button rightButton = selectRight.Find("btn").GetComponent<Button>();
        Button midButton = selectMid.Find("btn").GetComponent<Button>();
        TextMeshProUGUI leftText = selectLeft.Find("content").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI rightText = selectRight.Find("content").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI midText = selectMid.Find("content").GetComponent<TextMeshProUGUI>();
        GameObject adImage = selectLeft.Find("adImage").gameObject;
        adImage.SetActive(false);
        if (isLast)
        {
            selectLeft.gameObject.SetActive(false);
            selectRight.gameObject.SetActive(false);
            selectMid.gameObject.SetActive(true);

            // CheckLie strips markers from the button text, and the returned part before the first
            // '_' becomes the posted bubble text.
            midText.text = curNode.LeftChild.Data;
            string midStr = CheckLie(midText);
            midButton.onClick.RemoveAllListeners();
            midButton.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                selectParent.gameObject.SetActive(false);
                PersonTalk(midStr, false);

                // A missing reply after the middle or left option only logs, leaving the chat
                // stopped with the panel hidden; the right option treats a missing reply as a dead
                // fail instead.
                curNode = curNode.LeftChild.LeftChild;

                if (curNode == null)
                {
                    Debug.Log("内容为空");
                    return;
                }
                if (CheckFailReason(curNode.Data))
                {
                    return;
                }

                StartCoroutine(WomanTalk(1f, false));

            });
        }

        else
        {
            selectLeft.gameObject.SetActive(true);
            selectRight.gameObject.SetActive(true);
            selectMid.gameObject.SetActive(false);

            bool _same = false;
            string rightStr = "";

            // A right option ending in "_same" leads to the same reply as the left one.
            // "Sure_same" shows "Sure" and follows LeftChild.LeftChild.
            if (curNode.RightChild.Data.EndsWith("_same"))
            {
                _same = true;
                rightText.text = curNode.RightChild.Data.Split('_')[0];
                 rightStr = CheckLie(rightText);
            }
            else
            {
                rightText.text = curNode.RightChild.Data;
                rightStr = CheckLie(rightText);
            }
            leftText.text = curNode.LeftChild.Data;

            // Reveals the last photo by fading the real image in and the blurred overlay, its text
            // and its icon out over 0.5 s.
            System.Action showPhoto = () =>
            {
                photoImage.DOFade(1, .5f);
                photoImage.transform.Find("blur").GetComponent<Image>().DOFade(0, .5f);
                photoImage.transform.Find("blur").Find("text").GetComponent<Text>().DOFade(0, .5f);
                photoImage.transform.Find("blur").Find("text").Find("Image").GetComponent<Image>().DOFade(0, .5f);

            };


            // inViewPhoto is true only when the latest message was a photo. The preference
            // "blurPhoto_" + index is 1 (the default) while locked and 2 once unlocked, and the ad
            // badge on the left option shows only while locked.
            if (inViewPhoto)
            {
                if (PlayerPrefs.GetInt("blurPhoto_" + photoIndex, 1) == 1)
                {
                    adImage.SetActive(true);
                }
                Button blurButton = photoImage.transform.Find("blur").GetComponent<Button>();
                blurButton.onClick.RemoveAllListeners();
                // Tapping the blurred photo plays a rewarded ad when locked; only the reward
                // callback reveals the photo and stores 2, so later visits skip the ad.
                blurButton.onClick.AddListener(() =>
                {
                    SettingManager.Instance.ButtonClickHaptic();
                    if (PlayerPrefs.GetInt("blurPhoto_" + photoIndex, 1) == 1)
                    {
                        TTADManager.Instance.AdButtonClick(1, "查看头像", "-1");
                        if (TTADManager.Instance.couldShow)
                        {
                            TTADManager.Instance.AdShow(1, "查看头像", "-1");
                            TTADManager.Instance.AutoShowReward();
                            TTADManager.Instance.CheckRewardEvent();
                            TTADManager.Instance.RewardFinish += () =>
                            {
                                TTADManager.Instance.AdShowEnd(1, "查看头像", "", "success");
                                showPhoto();
                                adImage.SetActive(false);
                                PlayerPrefs.SetInt("blurPhoto_" + photoIndex, 2);
                            };
                            // When the noAd preference is 2, CheatRewardFinish is called right
                            // after the ad is requested.
                            if (PlayerPrefs.GetInt("noAd", 1) == 2)
                            {
                                TTADManager.Instance.CheatRewardFinish();
                            }
                        }
                        else
                        {
                            TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                        }
                    }
                    else
                    {
                        showPhoto();
                    }
                });
            }

            string leftStr = CheckLie(leftText);
            leftButton.onClick.RemoveAllListeners();
            // With a locked photo pending, the left option advances only inside the reward
            // callback. If no ad is ready, a tip shows and the panel stays up for another try.
            leftButton.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                System.Action nextBranch = () =>
                {
                    selectParent.gameObject.SetActive(false);

                    PersonTalk(leftStr, false);

                    curNode = curNode.LeftChild.LeftChild;
                    if (curNode == null)
                    {
                        Debug.Log("内容为空");
                        return;
                    }
                    if (CheckFailReason(curNode.Data))
                    {
                        return;
                    }

                    StartCoroutine(WomanTalk(1f, false));
                };
                if (inViewPhoto)
                {
                    if (PlayerPrefs.GetInt("blurPhoto_" + photoIndex, 1) == 1)
                    {
                        TTADManager.Instance.AdButtonClick(1, "查看头像", "-1");
                        if (TTADManager.Instance.couldShow)
                        {
                            TTADManager.Instance.AdShow(1, "查看头像", "-1");
                            TTADManager.Instance.AutoShowReward();
                            TTADManager.Instance.CheckRewardEvent();
                            TTADManager.Instance.RewardFinish += () =>
                            {
                                TTADManager.Instance.AdShowEnd(1, "查看头像", "", "success");
                                showPhoto();
                                nextBranch();
                                PlayerPrefs.SetInt("blurPhoto_" + photoIndex, 2);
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
                    }
                    else
                    {
                        showPhoto();
                        nextBranch();
                    }
                }
                else
                {
                    nextBranch();
                }
            });


            rightButton.onClick.RemoveAllListeners();
            // The right option never checks the photo gate; it posts its line and advances at
            // once.
            rightButton.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                selectParent.gameObject.SetActive(false);

                PersonTalk(rightStr, false);

                if (_same)
                {
                    curNode = curNode.LeftChild.LeftChild;
                }
                else
                {
                    curNode = curNode.RightChild.LeftChild;
                }

                if (curNode == null)
                {
                    ShowFail("dead");
                    return;
                }
                if (CheckFailReason(curNode.Data))
                {
                    return;
                }

                StartCoroutine(WomanTalk(1f, false));

            });
        }
    }

    /// <summary>
    /// Reads a reply node's text: "fail" as the first '_' part ends the level. With exactly two
    /// parts, for example "fail_dead", the second part is the banner reason. With one part, or
    /// three or more such as "fail_a_b", the plain "fail" reason is used. Returns true so the
    /// caller stops instead of starting WomanTalk.
    /// </summary>
    bool CheckFailReason(string data)
    {
        string[] splitData = data.Split('_');
        if (splitData[0] == "fail")
        {
            if (splitData.Length == 2)
            {
                ShowFail(splitData[1]);
            }
            else
            {
                ShowFail("fail");
            }
            alertPoint.SetActive(true);
            return true;
        }
        return false;
    }


    /// <summary>
    /// For "text_lie" the button shows the text plus a lie suffix; for any other second part, or
    /// for three or more parts, only the first part is shown. The returned first part is what gets
    /// posted, so the suffix never appears in the chat bubble.
    /// </summary>
    string CheckLie(TextMeshProUGUI text)
    {
        string[] splitData = text.text.Split('_');
        if (splitData.Length == 2)
        {
            if (splitData[1] == "lie")
            {
                text.text = splitData[0] + "(说谎)";
            }
            else
            {
                text.text = splitData[0];
            }
        }
        else
        {
            text.text = splitData[0];
        }
        return splitData[0];
    }


    /// <summary>
    /// Blocks input with the mask at once and reports the fail to TTADManager right away. After 2 s
    /// it plays the banner and grows the scroll view by 300 over 1 s. Three seconds after that (5 s
    /// from the call) ShowSettleFail runs through Invoke, which finds it by its name string.
    /// </summary>
    void ShowFail(string type = "")
    {
        chat.Find("mask").gameObject.SetActive(true);
        StartCoroutine(Delay(2, () =>
        {
            BarAnima(type, "fail");
            RectTransform rect = chatParent.parent.parent.GetComponent<RectTransform>();
            rect.DOSizeDelta(new Vector3(rect.sizeDelta.x, rect.sizeDelta.y + 300), 1);
            Invoke("ShowSettleFail", 3);

        }));

        TTADManager.Instance.EndPlay(chatType, "fail");

    }


    /// <summary>
    /// Same timing as ShowFail, ending in ShowSettleSuccess.
    /// </summary>
    void ShowSuccess(string type = "")
    {
        chat.Find("mask").gameObject.SetActive(true);
        StartCoroutine(Delay(2, () =>
        {
            BarAnima(type, "success");
            RectTransform rect = chatParent.parent.parent.GetComponent<RectTransform>();
            rect.DOSizeDelta(new Vector3(rect.sizeDelta.x, rect.sizeDelta.y + 300), 1);
            Invoke("ShowSettleSuccess", 3);
        }));

        TTADManager.Instance.EndPlay(chatType, "success");
    }

    /// <summary>
    /// Main and Valentine levels hand off to SettleManager. Friend and replay chats count a run,
    /// may show an interstitial, then rebuild the chat behind the mask and return to the friends
    /// list or the main screen. A friend win also adds intimacy for curChatFriendsName.
    /// </summary>
    void ShowSettleSuccess()
    {
        if (chatType == "mainLevel" || chatType == "valentineLevel")
        {
            SettleManager.Instance.ShowSuccess(false);
        }
        else if (chatType == "friendsLevel")
        {
            TTADManager.Instance.EndFriends(curChatFriendsName, "success");

            PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);
            ShowFullAd(() =>
            {
                MainManager.Instance.ShowMask(() =>
                {
                    StopAllCoroutines();
                    ReInit();

                    FriendsManager.Instance.ShowFriends();

                    FriendsManager.Instance.AddIntimacy(curChatFriendsName);
                });
            });
        }
        else if (chatType == "restartLevel" || chatType == "restartLevelValentine")
        {
            PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);
            ShowFullAd(() =>
            {
                MainManager.Instance.ShowMask(() =>
                {
                    StopAllCoroutines();
                    ReInit();
                    MainManager.Instance.ShowMain();
                });
            });
        }
    }

    /// <summary>
    /// inFail is set only when a main or Valentine level fails, and InitLevelContent clears it;
    /// tempLevel is -1, or the random level chosen for a player past the last level.
    /// </summary>
    bool inFail;
    int tempLevel;

    /// <summary>
    /// Mirrors ShowSettleSuccess; a main or Valentine fail also sets inFail so a retry reuses
    /// tempLevel.
    /// </summary>
    void ShowSettleFail()
    {
        if (chatType == "mainLevel" || chatType == "valentineLevel")
        {
            SettleManager.Instance.ShowFail(false);
            inFail = true;
        }
        else if (chatType == "friendsLevel")
        {
            TTADManager.Instance.EndFriends(curChatFriendsName, "fail");

            PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);
            ShowFullAd(() =>
            {
                MainManager.Instance.ShowMask(() =>
                {
                    StopAllCoroutines();
                    ReInit();

                    FriendsManager.Instance.ShowFriends();
                });
            });
        }
        else if (chatType == "restartLevel" || chatType == "restartLevelValentine")
        {
            PlayerPrefs.SetInt("runCount", PlayerPrefs.GetInt("runCount", 0) + 1);
            ShowFullAd(() =>
            {
                MainManager.Instance.ShowMask(() =>
                {
                    StopAllCoroutines();
                    ReInit();
                    MainManager.Instance.ShowMain();
                });
            });
        }
    }

    /// <summary>
    /// Runs action after an interstitial when FullAdTime allows one, or at once otherwise. Both the
    /// finish and the error callbacks run action, restart the cooldown and reset runCount to 0, so
    /// runCount counts settlements since the last ad.
    /// </summary>
    void ShowFullAd(System.Action action)
    {
        if (FullAdTime.Instance.CouldShow())
        {
            TTADManager.Instance.AdShow(2, "结算插屏", "-1");
            TTADManager.Instance.AutoShowFull();
            TTADManager.Instance.CheckFullEvent();
            TTADManager.Instance.FullFinish += () =>
            {
                action();

                TTADManager.Instance.AdShowEnd(2, "结算插屏", "-1", "成功");
                FullAdTime.Instance.StartCd();
                PlayerPrefs.SetInt("runCount", 0);


            };
            TTADManager.Instance.FullError += () =>
            {
                action();

                TTADManager.Instance.AdShowEnd(2, "结算插屏", "-1", "失败");
                FullAdTime.Instance.StartCd();
                PlayerPrefs.SetInt("runCount", 0);


            };
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Loads the main level. InitLevelContent may pick tempLevel, which then overrides the saved
    /// level for the goal text too. With 30 levels and a saved level of 31, a roll of 7 gives
    /// content and goal from level 7.
    /// </summary>
    void ShowLoad()
    {
        int level = PlayerPrefs.GetInt("level", 1);

        InitLevelContent();
        if (tempLevel != -1)
        {
            level = tempLevel;
        }



        // The Canvas mask fades to black in 0.5 s, the screens swap while it is black, and it
        // fades out in 0.5 s. Only then do the goal banner and the first messages start (no typing
        // indicator for the opening).
        Image loadImage = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        loadImage.gameObject.SetActive(true);
        loadImage.color = new Color(0, 0, 0, 0);
        loadImage.DOColor(new Color(0, 0, 0, 1f), 0.5f).OnComplete(() =>
        {
            chat.gameObject.SetActive(true);
            MainManager.Instance.HideMain();
            loadImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                loadPage.gameObject.SetActive(false);
                loadImage.gameObject.SetActive(false);
                BarAnima(levelTarget[level - 1], "target");
                StartCoroutine(WomanTalk(1.5f, true));
            });
        });
    }

    void ShowLoadRestart(int level)
    {
        InitLevelContentRestart(level);


        Image loadImage = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        loadImage.gameObject.SetActive(true);
        loadImage.color = new Color(0, 0, 0, 0);
        loadImage.DOColor(new Color(0, 0, 0, 1f), 0.5f).OnComplete(() =>
        {
            chat.gameObject.SetActive(true);
            MainManager.Instance.HideMain();
            loadImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                loadPage.gameObject.SetActive(false);
                loadImage.gameObject.SetActive(false);
                BarAnima(levelTarget[level - 1], "target");
                StartCoroutine(WomanTalk(1.5f, true));
            });
        });
    }

    /// <summary>
    /// The friend's level counter is stored per name; the goal string comes back from
    /// InitLevelContentFriends.
    /// </summary>
    void ShowLoadFriends(string name)
    {
        int level = PlayerPrefs.GetInt("level_" + name, 1);
        string target = InitLevelContentFriends(name);

        Image loadImage = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        loadImage.gameObject.SetActive(true);
        loadImage.color = new Color(0, 0, 0, 0);
        loadImage.DOColor(new Color(0, 0, 0, 1f), 0.5f).OnComplete(() =>
        {
            chat.gameObject.SetActive(true);
            MainManager.Instance.HideMain();
            loadImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                loadPage.gameObject.SetActive(false);
                loadImage.gameObject.SetActive(false);
                BarAnima(target, "target");
                StartCoroutine(WomanTalk(1.5f, true));
            });
        });
    }

    /// <summary>
    /// The Valentine level comes straight from its preference, with no clamp to the table size.
    /// </summary>
    void ShowLoadValentine()
    {
        int level = PlayerPrefs.GetInt("valentineLevel", 1);

        InitLevelContentValentine();


        Image loadImage = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        loadImage.gameObject.SetActive(true);
        loadImage.color = new Color(0, 0, 0, 0);
        loadImage.DOColor(new Color(0, 0, 0, 1f), 0.5f).OnComplete(() =>
        {
            chat.gameObject.SetActive(true);
            MainManager.Instance.HideMain();
            loadImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                loadPage.gameObject.SetActive(false);
                loadImage.gameObject.SetActive(false);
                BarAnima(levelTargetValentine[level - 1], "target");
                StartCoroutine(WomanTalk(1.5f, true));
            });
        });
    }

    void ShowLoadRestartValentine(int level)
    {
        InitLevelContentRestartValentine(level);


        Image loadImage = GameObject.Find("Canvas").transform.Find("mask").GetComponent<Image>();
        loadImage.gameObject.SetActive(true);
        loadImage.color = new Color(0, 0, 0, 0);
        loadImage.DOColor(new Color(0, 0, 0, 1f), 0.5f).OnComplete(() =>
        {
            chat.gameObject.SetActive(true);
            MainManager.Instance.HideMain();
            loadImage.DOFade(0, 0.5f).OnComplete(() =>
            {
                loadPage.gameObject.SetActive(false);
                loadImage.gameObject.SetActive(false);
                BarAnima(levelTargetValentine[level - 1], "target");
                StartCoroutine(WomanTalk(1.5f, true));
            });
        });
    }

    /// <summary>
    /// Selects main content for the saved level and sets up the layout. A level past GetLevelCount
    /// draws a random level in 1..count unless a failed attempt is being retried, in which case the
    /// earlier pick is kept.
    /// </summary>
    void InitLevelContent()
    {
        int level = PlayerPrefs.GetInt("level", 1);
        int levelCount = MainManager.Instance.GetLevelCount();

        if (level > levelCount)
        {
            if (!inFail)
            {
                tempLevel = Random.Range(1, levelCount + 1);
            }
            level = tempLevel;
        }

        personName.text = levelPersonName[level - 1];
        targetName = levelPersonName[level - 1];
        selfName = ExcelReader.Instance.sex[level - 1];

        curLevelContent = levelContent[level - 1];
        
        curLevelChatHeight = 547;

        float adjust = 0;
        // Aspect adjustment: about 1.77 gives 0, 2.16 gives 300, 2 gives 200, and 2.33 gives 450;
        // anything else gives 0. The order matters: a ratio of 2.07 is within 0.1 of both 2.16 and
        // 2, and the earlier 2.16 test wins with 300.
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 1.77f) < 0.1f)
        {
            adjust = 0;

        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            adjust = 300;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2f) < 0.1f)
        {
            adjust = 200;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            adjust = 450;
        }

        // With adjust 300, Content becomes 1246.4 high, and the overflow limit becomes -338 - 200
        // = -538.
        contentRectBaseHeight = 946.4f + adjust;

        RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight);

        chatContentSizeLimit = chatContentSizeLimitStatic - adjust / 1.5f;

        // Every level starts at the tree root; inFail is cleared so the next fail sets it afresh.
        curNode = curLevelContent.Root();
        inFail = false;
    }

    /// <summary>
    /// Friend version: the name indexes friendsSelfNameDic and friendsInfoDic, so a name missing
    /// from either throws KeyNotFoundException. Returns the goal text for the friend's current
    /// level.
    /// </summary>
    string InitLevelContentFriends(string name)
    {
        Dictionary<string, FriendsInfo> friendsInfo = ExcelReader.Instance.friendsInfoDic;
        int level = PlayerPrefs.GetInt("level_" + name, 1);
        personName.text = name;
        targetName = name;
        selfName = ExcelReader.Instance.friendsSelfNameDic[name];

        curLevelContent = friendsInfo[name].friendsLevelContent[level - 1];

        curLevelChatHeight = 547;

        float adjust = 0;
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 1.77f) < 0.1f)
        {
            adjust = 0;

        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            adjust = 300;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2f) < 0.1f)
        {
            adjust = 200;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            adjust = 450;
        }

        contentRectBaseHeight = 946.4f + adjust;

        RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight);

        chatContentSizeLimit = chatContentSizeLimitStatic - adjust / 1.5f;

        curNode = curLevelContent.Root();

        return friendsInfo[name].target[level - 1];
    }


    /// <summary>
    /// Replay version: uses the given 1-based level directly, without the tempLevel logic.
    /// </summary>
    void InitLevelContentRestart(int level)
    {
        personName.text = levelPersonName[level - 1];
        targetName = levelPersonName[level - 1];
        selfName = ExcelReader.Instance.sex[level - 1];

        curLevelContent = levelContent[level - 1];

        curLevelChatHeight = 547;

        float adjust = 0;
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 1.77f) < 0.1f)
        {
            adjust = 0;

        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            adjust = 300;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2f) < 0.1f)
        {
            adjust = 200;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            adjust = 450;
        }

        contentRectBaseHeight = 946.4f + adjust;

        RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight);

        chatContentSizeLimit = chatContentSizeLimitStatic - adjust / 1.5f;

        curNode = curLevelContent.Root();
    }

    /// <summary>
    /// Valentine version, indexed by the saved Valentine level.
    /// </summary>
    void InitLevelContentValentine()
    {

        int level = PlayerPrefs.GetInt("valentineLevel", 1);
        personName.text = levelPersonNameValentine[level - 1];
        targetName = levelPersonNameValentine[level - 1];
        selfName = ExcelReader.Instance.sexValentine[level - 1];

        curLevelContent = levelContentValentine[level - 1];

        curLevelChatHeight = 547;

        float adjust = 0;
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 1.77f) < 0.1f)
        {
            adjust = 0;

        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            adjust = 300;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2f) < 0.1f)
        {
            adjust = 200;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            adjust = 450;
        }

        contentRectBaseHeight = 946.4f + adjust;

        RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight);

        chatContentSizeLimit = chatContentSizeLimitStatic - adjust / 1.5f;

        curNode = curLevelContent.Root();
    }
    /// <summary>
    /// Valentine replay version for a given 1-based level.
    /// </summary>
    void InitLevelContentRestartValentine(int level)
    {

        personName.text = levelPersonNameValentine[level - 1];
        targetName = levelPersonNameValentine[level - 1];
        selfName = ExcelReader.Instance.sexValentine[level - 1];

        curLevelContent = levelContentValentine[level - 1];

        curLevelChatHeight = 547;

        float adjust = 0;
        if (Mathf.Abs((Screen.height * 1f) / Screen.width - 1.77f) < 0.1f)
        {
            adjust = 0;

        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.16f) < 0.1f)
        {
            adjust = 300;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2f) < 0.1f)
        {
            adjust = 200;
        }
        else if (Mathf.Abs((Screen.height * 1f) / Screen.width - 2.33f) < 0.1f)
        {
            adjust = 450;
        }

        contentRectBaseHeight = 946.4f + adjust;

        RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight);

        chatContentSizeLimit = chatContentSizeLimitStatic - adjust / 1.5f;

        curNode = curLevelContent.Root();
    }

    /// <summary>
    /// Waits delay/2, shows the typing indicator unless this is the opening, and waits delay. It
    /// then posts each '_' part of curNode.Data 0.8 s apart and calls ShowSelect after the last
    /// part. A fail or success part ends the level, using the following part as the reason if there
    /// is one. "Hi_photo2_success_x" posts "Hi", then photo 2, then shows a success banner reading
    /// "x".
    /// </summary>
    IEnumerator WomanTalk(float delay, bool isStart)
    {
        yield return new WaitForSeconds(delay / 2);
        if (!isStart)
        {
            womanLoading.SetActive(true);
            personName.gameObject.SetActive(false);
            StartCoroutine("WomanLoadingAnima");
        }

        yield return new WaitForSeconds(delay);

        string data = curNode.Data;
        string[] datas = data.Split('_');
        for (int i = 0; i < datas.Length; i++)
        {
            // The indicator is stopped just before the last part is posted; an ending marker that
            // is not last stops it explicitly.
            if (!isStart && i == datas.Length - 1)
            {
                StopLoading();
            }
            if (datas[i] == "fail")
            {
                if (i < datas.Length - 1)
                {
                    ShowFail(datas[i + 1]);
                    StopLoading();
                }
                else
                {
                    ShowFail("fail");
                }
                yield break;
            }
            if (datas[i] == "success")
            {
                if (i < datas.Length - 1)
                {
                    ShowSuccess(datas[i + 1]);
                    StopLoading();
                }
                else
                {
                    ShowSuccess("success");
                }
                yield break;
            }

            // A part starting with "photo" becomes a photo bubble.
            if (datas[i].StartsWith("photo"))
            {
                PersonPhoto(datas[i]);
            }
            else
            {
                PersonTalk(datas[i], true);
            }

            AudioManager.Instance.PlayAudio("recieve");
            yield return new WaitForSeconds(0.8f);
        }

        ShowSelect();
    }

    /// <summary>
    /// StopCoroutine with a string only stops coroutines started by the same string, which is how
    /// WomanLoadingAnima is started.
    /// </summary>
    void StopLoading()
    {
        womanLoading.SetActive(false);
        personName.gameObject.SetActive(true);
        StopCoroutine("WomanLoadingAnima");
    }

    /// <summary>
    /// Cycles the typing text through one, two and three dots every 0.2 s until StopLoading stops
    /// it.
    /// </summary>
    IEnumerator WomanLoadingAnima()
    {
        while (true)
        {
            womanLoading.GetComponent<Text>().text = "打字中.";
            yield return new WaitForSeconds(0.2f);
            womanLoading.GetComponent<Text>().text = "打字中..";
            yield return new WaitForSeconds(0.2f);
            womanLoading.GetComponent<Text>().text = "打字中...";
            yield return new WaitForSeconds(0.2f);
        }

    }

    /// <summary>
    /// The most recent photo bubble and its number; ShowSelect's photo gate reads both.
    /// </summary>
    Image photoImage;
    int photoIndex;

    /// <summary>
    /// Posts a text bubble at curLevelChatHeight. The other side's bubble uses their avatar and
    /// name. The player's bubble uses the current avatar (or a fixed limited sprite on Valentine
    /// levels), plays the send sound and becomes alertPoint.
    /// </summary>
    void PersonTalk(string data, bool isWoman)
    {
        Transform cell;

        if (isWoman)
        {
            cell = Instantiate(cellLeft, chatParent).transform;
            cell.Find("touxiangMask").Find("touxiang").GetComponent<Image>().sprite = TouxiangManager.Instance.GetTouxiangSprite(personName.text);
            cell.Find("touxiangMask").Find("name").GetComponent<Text>().text = targetName;
        }
        else
        {
            cell = Instantiate(cellRight, chatParent).transform;
            alertPoint = cell.Find("Panel").Find("textBg").Find("Text").Find("alert").gameObject;
            if (chatType == "valentineLevel" || chatType == "restartLevelValentine")
            {
                cell.Find("touxiangMask").Find("touxiang").GetComponent<Image>().sprite = TouxiangManager.Instance.limitedSprites[0];
            }
            else
            {
                cell.Find("touxiangMask").Find("touxiang").GetComponent<Image>().sprite = TouxiangManager.Instance.GetCurTouxiang();
            }
            AudioManager.Instance.PlayAudio("send");
            cell.Find("touxiangMask").Find("name").GetComponent<Text>().text = selfName;

        }

        RectTransform textRect = cell.Find("Panel").Find("textBg").Find("Text").GetComponent<RectTransform>();

        textRect.GetComponent<TextMeshProUGUI>().text = data;

        cell.localPosition = new Vector3(cell.localPosition.x, curLevelChatHeight, cell.localPosition.z);

        // The first wait lets the layout size the text so wide lines can be capped at 475. The
        // second lets the capped size settle before the height is read.
        StartCoroutine(Delay(0.02f, () =>
        {
            if (textRect.sizeDelta.x > 475)
            {
                textRect.transform.parent.GetComponent<LayoutElement>().preferredWidth = 475;
            }
            StartCoroutine(Delay(0.04f, () =>
            {
                // The cursor moves down by the text height plus 48; for example, from 547 with a
                // 60-high text it goes to 439.
                curLevelChatHeight -= (int)textRect.sizeDelta.y + 48;

                // Once the cursor passes the limit, Content grows by the overflow and slides up by
                // the same amount. A cursor of -400 against a -338 limit gives 62, so the height
                // becomes base + 62 and the local y becomes 62.
                float adjust = chatContentSizeLimit - curLevelChatHeight;
                if (adjust > 0)
                {
                    RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight + adjust);

                    rect.DOLocalMoveY(adjust, 0.5f);
                }
            }));
        }));

        // Any text bubble ends a pending photo, so the ad gate only applies to the choice right
        // after a photo.
        inViewPhoto = false;
    }


    bool inViewPhoto;

    /// <summary>
    /// "photo3" splits on "photo" into "" and "3", giving index 3 and element 2 of the sprite
    /// arrays. A missing or non-numeric suffix makes int.Parse throw FormatException.
    /// </summary>
    void PersonPhoto(string data)
    {
        photoIndex = int.Parse(data.Split(new string[] { "photo" }, System.StringSplitOptions.None)[1]);

        Transform cell;

        cell = Instantiate(cellPhoto, chatParent).transform;
        cell.Find("touxiangMask").Find("touxiang").GetComponent<Image>().sprite = TouxiangManager.Instance.GetTouxiangSprite(personName.text);
        cell.Find("touxiangMask").Find("name").GetComponent<Text>().text = targetName;

        RectTransform textRect = cell.Find("Panel").Find("textBg").Find("photo").GetComponent<RectTransform>();

        Image image = cell.Find("Panel").Find("textBg").Find("photo").GetComponent<Image>();
        photoImage = image;
        image.sprite = photos[photoIndex - 1];
        image.transform.Find("blur").GetComponent<Image>().sprite = blurPhotos[photoIndex - 1];
        image.SetNativeSize();
        // The real image starts transparent behind the blur overlay; already unlocked photos hide
        // only the overlay's hint text until they are revealed.
        image.color = new Color(1, 1, 1, 0);

        if (PlayerPrefs.GetInt("blurPhoto_" + photoIndex, 1) == 2)
        {
            image.transform.Find("blur").Find("text").gameObject.SetActive(false);
        }

        cell.localPosition = new Vector3(cell.localPosition.x, curLevelChatHeight, cell.localPosition.z);


        StartCoroutine(Delay(0.04f, () =>
        {
            // Same stacking and overflow rule as PersonTalk, with a 55 gap and no width cap.
            curLevelChatHeight -= (int)textRect.sizeDelta.y + 55;

            float adjust = chatContentSizeLimit - curLevelChatHeight;
            if (adjust > 0)
            {
                RectTransform rect = chatParent.parent.GetComponent<RectTransform>();

                rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRectBaseHeight + adjust);

                rect.DOLocalMoveY(adjust, 0.5f);
            }
        }));



        inViewPhoto = true;
    }

    /// <summary>
    /// Runs action after time seconds as a coroutine on this component, so StopAllCoroutines also
    /// cancels it.
    /// </summary>
    IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children stay in place while the loop
    /// walks them by index.
    /// </summary>
    void ClearContent()
    {
        int length = chatParent.childCount;

        for (int i = 0; i < length; i++)
        {
            Destroy(chatParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Keys 1, 2 and 3 run the left, right and middle choice handlers through onClick.Invoke. N
    /// sets couldShow and stores 2 in noAd, the value the photo gates check before calling
    /// CheatRewardFinish.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            selectLeft.Find("btn").GetComponent<Button>().onClick.Invoke();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            selectRight.Find("btn").GetComponent<Button>().onClick.Invoke();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            selectMid.Find("btn").GetComponent<Button>().onClick.Invoke();
        }
        if(Input.GetKeyDown(KeyCode.N)){
            TTADManager.Instance.couldShow=true;   
            PlayerPrefs.SetInt("noAd",2);


        }
    }
}
