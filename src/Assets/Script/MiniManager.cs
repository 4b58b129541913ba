/*
 * Runs the per-level mini game, currently a three-choice guessing puzzle, between main levels.
 * Progress lives in PlayerPrefs: "level" picks the row of the loaded tables, "miniIndex"+level
 * picks which mini game of that level comes next, and "inMini"+level flags that one is pending.
 * CheckMini sets that flag, EnterMini later reads it and calls PlayMini, and PlayMini builds the
 * puzzle UI. A button click shows the result, then after timed delays plays a banner animation,
 * opens the settle screen and destroys the puzzle. Init must run before CheckMini or PlayMini,
 * because those read the tables Init copies from ExcelReader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MiniManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last MiniManager to wake is the one Instance returns.
    /// </summary>
    private static MiniManager instance;
    public static MiniManager Instance => instance;

    /// <summary>
    /// One row per level, indexed by level - 1; each entry is the type label of that level's mini
    /// game at position miniIndex - 1.
    /// </summary>
    private List<List<string>> miniType;
    /// <summary>
    /// Same shape as miniType; each entry is the 1-based puzzle number passed to PlayGuess and used
    /// to index the guess arrays below.
    /// </summary>
    private List<List<int>> miniLevel;

    private string[] guessTip;
    private int[] guessContent;
    /// <summary>
    /// Each answer string is split on '_': element 0 is the button label and element 1 is "success"
    /// or "fail".
    /// </summary>
    private string[] answer1;
    private string[] answer2;
    private string[] answer3;

    /// <summary>
    /// Indexed by guessContent value - 1, so a content value of 1 shows the first sprite.
    /// </summary>
    public Sprite[] contentSprites;

    public GameObject guessGo;

    /// <summary>
    /// Puzzle number of the mini game being played, reported with the guess result through
    /// EndGuess.
    /// </summary>
    private int curMiniIndex;

    private void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        miniType = ExcelReader.Instance.miniType;
        miniLevel = ExcelReader.Instance.miniLevel;

        guessTip = ExcelReader.Instance.guessTip;
        guessContent = ExcelReader.Instance.guessContent;
        answer1 = ExcelReader.Instance.answer1;
        answer2 = ExcelReader.Instance.answer2;
        answer3 = ExcelReader.Instance.answer3;
    }

    /// <summary>
    /// Returns true whenever the pending flag for the current level is set, even if PlayMini then
    /// declines; the main view is hidden only when PlayMini succeeds.
    /// </summary>
    public bool EnterMini()
    {
        var level = PlayerPrefs.GetInt("level", 1);
        if (PlayerPrefs.GetInt("inMini" + level, 0) == 1)
        {
            if (PlayMini()) MainManager.Instance.HideMain();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the pending flag first, so it stays 0 unless a mini game exists at the stored
    /// position. Example: if level 2 has one entry and miniIndex2 is 1, the flag becomes 1; after a
    /// win raises miniIndex2 to 2, Count 1 &lt; 2 makes this return false.
    /// </summary>
    public bool CheckMini()
    {
        var level = PlayerPrefs.GetInt("level", 1);
        var miniIndex = PlayerPrefs.GetInt("miniIndex" + level, 1);
        PlayerPrefs.SetInt("inMini" + level, 0);

        if (miniType[level - 1].Count <= 0) return false;
        if (miniType[level - 1].Count < miniIndex) return false;
        
        PlayerPrefs.SetInt("inMini" + level, 1);

        return true;
    }

    /// <summary>
    /// Bails out when the stored level is past the level count, so the level - 1 row lookups below
    /// stay in range.
    /// </summary>
    public bool PlayMini()
    {
        var level = PlayerPrefs.GetInt("level", 1);
        var miniIndex = PlayerPrefs.GetInt("miniIndex" + level, 1);
        var levelCount = MainManager.Instance.GetLevelCount();

        if (level > levelCount) return false;

        // The flag is cleared before the bounds checks, so a level with no mini game left ends
        // with no pending mini game.
        PlayerPrefs.SetInt("inMini" + level, 0);

        if (miniType[level - 1].Count <= 0) return false;
        if (miniType[level - 1].Count < miniIndex) return false;

        var type = miniType[level - 1][miniIndex - 1];
        var index = miniLevel[level - 1][miniIndex - 1];
        curMiniIndex = index;

        // Only the guess type label opens a UI. Any other type shows nothing, yet still sets the
        // flag again and returns true.
        if (type == "猜谜") PlayGuess(index);
        
        PlayerPrefs.SetInt("inMini" + level, 1);

        return true;
    }

    /// <summary>
    /// All setup runs inside the ShowMask callback, so the puzzle is built only when the mask calls
    /// back. Every click handler captures the locals of that callback, remainHint included, so
    /// changes made by one handler are seen by the others.
    /// </summary>
    private void PlayGuess(int index)
    {
        
        MainManager.Instance.ShowMask(() =>
        {
            var tip = guessTip[index - 1];
            var content = guessContent[index - 1];

            var a1 = answer1[index - 1].Split('_');
            var a2 = answer2[index - 1].Split('_');
            var a3 = answer3[index - 1].Split('_');

            // Hints are shared across puzzles and start at 3 when nothing has been saved.
            var remainHint = PlayerPrefs.GetInt("hint", 3);

            var guessTrans = Instantiate(guessGo, GameObject.Find("Canvas").transform.Find("Chat")).transform;

            var hintText = guessTrans.Find("nameBg").Find("tip").Find("Text").GetComponent<Text>();
            var targetText = guessTrans.Find("target").Find("targetText").GetComponent<Text>();
            var contentImg = guessTrans.Find("content").GetComponent<Image>();
            var b1 = guessTrans.Find("Select").Find("btn1").Find("Button").Find("Text").GetComponent<Text>();
            var b2 = guessTrans.Find("Select").Find("btn2").Find("Button").Find("Text").GetComponent<Text>();
            var b3 = guessTrans.Find("Select").Find("btn3").Find("Button").Find("Text").GetComponent<Text>();

            // Height-to-width ratio. For 1080x2340 it is about 2.167, within 0.1 of 2.16, so the
            // panel moves down by 3% of the current resolution height (about 70 units at 2340).
            var height = Screen.height * 1f / Screen.width;
            if (Mathf.Abs(height - 2.16f) < 0.1f)
            {
                guessTrans.localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0f);
            }
            else if (Mathf.Abs(height - 2.33f) < 0.1f)
            {
                guessTrans.localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0f);
            }
            
            var targetFailTrans = guessTrans.Find("targetFail");
            var targetSuccessTrans = guessTrans.Find("targetSuccess");

            var btn1Trans = guessTrans.Find("Select").Find("btn1");
            var btn2Trans = guessTrans.Find("Select").Find("btn2");
            var btn3Trans = guessTrans.Find("Select").Find("btn3");
            var targetTrans = guessTrans.Find("target");

            float animaTime = 0.8f;
            var aeAnima = ChatManager.Instance.barEase;
            // From() makes each element slide in from 750 units above its layout position. The 0.1
            // s steps stagger the arrival from the third button up to the target text.
            btn3Trans.DOLocalMove(btn3Trans.localPosition + Vector3.up * 750, animaTime).From().SetEase(aeAnima);
            btn2Trans.DOLocalMove(btn2Trans.localPosition + Vector3.up * 750, animaTime).From().SetEase(aeAnima).SetDelay(0.1f);
            btn1Trans.DOLocalMove(btn1Trans.localPosition + Vector3.up * 750, animaTime).From().SetEase(aeAnima).SetDelay(0.2f);
            contentImg.transform.DOLocalMove(contentImg.transform.localPosition + Vector3.up * 750, animaTime).From().SetEase(aeAnima).SetDelay(0.3f);
            targetTrans.DOLocalMove(targetTrans.localPosition + Vector3.up * 750, animaTime).From().SetEase(aeAnima).SetDelay(0.4f);

            hintText.text = $"x{remainHint}";
            // With hints left the normal icon shows; at zero the ad icon shows and the button's
            // listener takes the ad path.
            guessTrans.Find("nameBg").Find("tip").Find("normal").gameObject.SetActive(remainHint > 0);
            guessTrans.Find("nameBg").Find("tip").Find("ad").gameObject.SetActive(remainHint <= 0);
            targetText.text = tip;
            contentImg.sprite = contentSprites[content - 1];
            contentImg.SetNativeSize();
            b1.text = a1[0];
            b2.text = a2[0];
            b3.text = a3[0];

            var hintBtn = guessTrans.Find("nameBg").Find("tip").GetComponent<Button>();
            var settingBtn = guessTrans.Find("nameBg").Find("setting").GetComponent<Button>();
            var btn1 = btn1Trans.Find("Button").GetComponent<Button>();
            var btn2 = btn2Trans.Find("Button").GetComponent<Button>();
            var btn3 = btn3Trans.Find("Button").GetComponent<Button>();

            // Listeners are cleared before adding, because the button comes from a fresh copy of
            // the prefab that may already carry listeners.
            hintBtn.onClick.RemoveAllListeners();
            hintBtn.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                // Uses a hint by making the first correct answer's outline pulse, checking buttons
                // 1, 2 then 3. It then removes this listener, so one puzzle can use at most one
                // hint.
                if (remainHint > 0)
                {
                    if (a1[1] == "success")
                    {
                        btn1.GetComponent<Outline>().enabled = true;
                        btn1.GetComponent<Outline>().DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
                    }
                    else if (a2[1] == "success")
                    {
                        btn2.GetComponent<Outline>().enabled = true;
                        btn2.GetComponent<Outline>().DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
                    }
                    else if (a3[1] == "success")
                    {
                        btn3.GetComponent<Outline>().enabled = true;
                        btn3.GetComponent<Outline>().DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
                    }

                    hintBtn.onClick.RemoveAllListeners();

                    remainHint--;

                    hintText.text = $"x{remainHint}";
                    
                    PlayerPrefs.SetInt("hint", remainHint);
                }
                else
                {
                    // No hints left: reports the ad click and plays a rewarded ad only when
                    // TTADManager says one can be shown.
                    TTADManager.Instance.AdButtonClick(1, "hint次数", "-1");
                    if (TTADManager.Instance.couldShow)
                    {
                        TTADManager.Instance.AdShow(1, "hint次数", "-1");
                        TTADManager.Instance.AutoShowReward();
                        TTADManager.Instance.CheckRewardEvent();

                        // On reward, hints rise by 4 and the hint listener, still attached in this
                        // branch, is invoked at once so the reward applies a hint straight away.
                        // Example: 0 becomes 4, the invoke highlights the answer and spends one,
                        // and x3 is shown and saved.
                        TTADManager.Instance.RewardFinish += () =>
                        {
                            TTADManager.Instance.AdShowEnd(1, "hint次数", "-1", "success");
                               
                            remainHint += 4;
                            hintText.text = $"x{remainHint}";
                            PlayerPrefs.SetInt("hint", remainHint);
                            hintBtn.onClick.Invoke();
                            // After the invoke the listeners are removed again, so the reward
                            // cannot trigger a second hint for this puzzle.
                            hintBtn.onClick.RemoveAllListeners();

                            guessTrans.Find("nameBg").Find("tip").Find("normal").gameObject.SetActive(remainHint > 0);
                            guessTrans.Find("nameBg").Find("tip").Find("ad").gameObject.SetActive(remainHint <= 0);
                        };
                        
                        // When the stored "noAd" value is 2, CheatRewardFinish is called right
                        // after the handler is attached.
                        if (PlayerPrefs.GetInt("noAd", 1) == 2) TTADManager.Instance.CheatRewardFinish();
                    }
                    else
                    {
                        TipPop.GenerateTip("广告未准备好，请勿频繁点击", 0.5f);
                    }
                }
            });

            settingBtn.onClick.RemoveAllListeners();
            settingBtn.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                SettingManager.Instance.OpenSetting();
            });

            btn1.onClick.RemoveAllListeners();
            btn1.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                // Only the exact text "fail" counts as wrong; any other second element is taken as
                // correct.
                if (a1[1] == "fail")
                {
                    ShowGuessResult(btn1,false);
                    ShowFail(guessTrans);
                }
                else
                {
                    ShowGuessResult(btn1,true);
                    ShowSuccess(guessTrans);
                }
            });
            btn2.onClick.RemoveAllListeners();
            btn2.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                if (a2[1] == "fail")
                {
                    ShowGuessResult(btn2,false);
                    ShowFail(guessTrans);
                }
                else
                {
                    ShowGuessResult(btn2,true);
                    ShowSuccess(guessTrans);
                }
            });
            btn3.onClick.RemoveAllListeners();
            btn3.onClick.AddListener(() =>
            {
                SettingManager.Instance.ButtonClickHaptic();
                if (a3[1] == "fail")
                {
                    ShowGuessResult(btn3,false);
                    ShowFail(guessTrans);
                }
                else
                {
                    ShowGuessResult(btn3,true);
                    ShowSuccess(guessTrans);
                }
            });
        });
    }

    /// <summary>
    /// Shows the tick or cross overlay on the clicked button and scales it up from zero over 0.5 s.
    /// On success the inner "rotate" child turns by -45 degrees every 0.3 s without stopping.
    /// </summary>
    private void ShowGuessResult(Button btn, bool result)
    {
        var resultTrans = btn.transform.Find("result");
        resultTrans.gameObject.SetActive(true);
        if (result)
        {
            resultTrans.Find("success").gameObject.SetActive(true);
            resultTrans.Find("fail").gameObject.SetActive(false);
            resultTrans.Find("success").DOScale(0,0.5f).From();
            resultTrans.Find("success").Find("rotate").DORotate(new Vector3(0,0,-45),0.3f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        }
        else
        {
            resultTrans.Find("success").gameObject.SetActive(false);
            resultTrans.Find("fail").gameObject.SetActive(true);
            resultTrans.Find("fail").DOScale(0,0.5f).From();
        }
    }
    
    /// <summary>
    /// Enables the "mask" child of the puzzle, then plays the fail banner after 1.2 s and, 3 s
    /// later, opens the fail settle screen and destroys the puzzle, 4.2 s after the click. Both
    /// analytics calls run at once, before any delay.
    /// </summary>
    private void ShowFail(Transform target)
    {
        target.Find("mask").gameObject.SetActive(true);
        StartCoroutine(Delay(1.2f, () =>
        {
            BarAnima(target, "fail");
            StartCoroutine(Delay(3, () =>
            {
                ShowSettleFail();
                Destroy(target.gameObject);
            }));
        }));

        TTADManager.Instance.EndPlay("guess", "fail");
        TTADManager.Instance.EndGuess(curMiniIndex, "fail");
    }

    /// <summary>
    /// Same timing as ShowFail but with the success banner and settle screen. Reaching
    /// ShowSettleSuccess is what moves the level on to its next mini game.
    /// </summary>
    private void ShowSuccess(Transform target)
    {
        target.Find("mask").gameObject.SetActive(true);
        StartCoroutine(Delay(1.2f, () =>
        {
            BarAnima(target, "success");
            StartCoroutine(Delay(3, () =>
            {
                ShowSettleSuccess();
                Destroy(target.gameObject);
            }));
        }));

        TTADManager.Instance.EndPlay("guess", "success");
        TTADManager.Instance.EndGuess(curMiniIndex, "success");
    }

    private void ShowSettleSuccess()
    {
        var level = PlayerPrefs.GetInt("level", 1);
        var miniIndex = PlayerPrefs.GetInt("miniIndex" + level, 1);
        // Raising miniIndex for this level makes the next CheckMini or PlayMini look at the
        // following entry, or find none.
        PlayerPrefs.SetInt("miniIndex" + level, miniIndex + 1);

        SettleManager.Instance.ShowSuccess(true);
    }

    private void ShowSettleFail()
    {
        SettleManager.Instance.ShowFail(true);
    }

    /// <summary>
    /// Runs on this component, so a callback is lost if this object is disabled or destroyed before
    /// the wait ends.
    /// </summary>
    private IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
    /// <summary>
    /// Plays the result banner inside the puzzle. "dead" takes the same branch as "fail", and any
    /// other type does nothing. Fades put alpha back to 1 when they end, so the next showing starts
    /// opaque.
    /// </summary>
    private void BarAnima(Transform targetTrans, string type)
    {
        if (type == "success")
        {
            AudioManager.Instance.PlayAudio("win");
            var targetTransSuccess = targetTrans.Find("targetSuccess");
            
            targetTransSuccess.gameObject.SetActive(true);

            var mid = targetTransSuccess.Find("mid");
            var text = targetTransSuccess.Find("targetText").GetComponent<Text>();
            var title = targetTransSuccess.Find("title").GetComponent<Text>();
            var icon1 = targetTransSuccess.Find("anima").Find("icon1").GetComponent<Image>();
            var icon2 = targetTransSuccess.Find("anima").Find("icon2").GetComponent<Image>();
            var colors = targetTransSuccess.Find("anima").Find("color");

            // The confetti stays hidden until the tween below completes.
            colors.gameObject.SetActive(false);

            float aeTime = 0.8f;
            float outTime = 0.9f;
            float showTime = 0.6f;

            // Scaling to its current scale changes nothing and serves as a timer of aeTime - 0.55
            // = 0.25 s before the confetti appears.
            colors.DOScale(colors.localScale, aeTime - 0.55f).OnComplete(() =>
            {
                colors.gameObject.SetActive(true);
                for (var i = 0; i < colors.childCount; i++)
                {
                    // Each confetti child flies out from the group's center to its layout position
                    // over 2 s while fading out and turning by a random whole number of degrees
                    // from -600 to 599.
                    colors.GetChild(i).DOLocalMove(Vector3.zero, 2).From().SetEase(Ease.OutCirc);
                    colors.GetChild(i).GetComponent<Image>().DOFade(0, 2);
                    colors.GetChild(i).DOLocalRotate(colors.GetChild(i).localEulerAngles + new Vector3(0, 0, UnityEngine.Random.Range(-600,600)), 2);
                }
            });
            
            var aeAnima = ChatManager.Instance.barEase;
            mid.DOLocalMove(mid.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima);
            text.transform.DOLocalMove(text.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.1f);
            icon1.transform.DOLocalMove(icon1.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.2f);
            icon2.transform.DOLocalMove(icon2.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.25f);
            // The title arrives last, at 0.3 + 0.8 = 1.1 s. Its completion starts every fade-out
            // after a further 0.6 s, so all have faded by 2.6 s, before the 3 s delay that
            // destroys the puzzle.
            title.transform.DOLocalMove(title.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.3f).OnComplete(() =>
            {
                title.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    title.DOFade(1, 0.1f);
                    // Restores the title's alpha and hides the banner once the title has faded.
                    targetTransSuccess.gameObject.SetActive(false);
                });
                mid.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    mid.GetComponent<Image>().DOFade(1, 0.1f);
                });
                icon1.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    icon1.DOFade(1, 0.1f);
                });
                icon2.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    icon2.DOFade(1, 0.1f);
                });
                text.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    text.DOFade(1, 0.1f);
                });
            }).SetEase(aeAnima);

            text.text = "答对了";
        }
        else if (type == "fail" || type == "dead")
        {
            AudioManager.Instance.PlayAudio("fail");
            var targetTransFail = targetTrans.Find("targetFail");
            

            targetTransFail.gameObject.SetActive(true);
            
            var mid = targetTransFail.Find("mid");
            var text = targetTransFail.Find("targetText").GetComponent<Text>();
            var title = targetTransFail.Find("title").GetComponent<Text>();
            var image = targetTransFail.Find("icon").GetComponent<Image>();

            float aeTime = 0.8f;
            float outTime = 0.9f;
            float showTime = 0.6f;

            var aeAnima = ChatManager.Instance.barEase;
            mid.DOLocalMove(mid.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima);
            text.transform.DOLocalMove(text.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.1f);
            image.transform.DOLocalMove(image.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.2f);
            // Same timing as the success branch, with a single icon and no confetti. The title
            // fade hides the fail banner at the end.
            title.transform.DOLocalMove(title.transform.localPosition + Vector3.up * 750, aeTime).From().SetEase(aeAnima).SetDelay(0.3f).OnComplete(() =>
            {
                title.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    title.DOFade(1, 0.1f);
                    targetTransFail.gameObject.SetActive(false);
                });
                mid.GetComponent<Image>().DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    mid.GetComponent<Image>().DOFade(1, 0.1f);
                });
                image.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    image.DOFade(1, 0.1f);
                });
                text.DOFade(0, outTime).SetDelay(showTime).OnComplete(() =>
                {
                    text.DOFade(1, 0.1f);
                });
            }).SetEase(aeAnima);

            text.text = "答错了";
        }

    }

}
