/*
 * Plays the guess mini-game that follows levels 2 and 4. It is reached either by winning and
 * leaving the settle, or by starting at a level with inMini2 preset. Outlined reports a hint
 * through the Outline on an answer button, and Picture names the question sprite. Answers, hints
 * and rewards are checked through the shown texts and PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The guess mini-game after levels 2 and 4.
public class GuessTests
{
    const string Guess = "Canvas/Chat/GuessGo(Clone)";

    /// <summary>
    /// A hint marks the right answer by enabling its button's Outline, so only that flag is read.
    /// </summary>
    static bool Outlined(int answer)
    {
        return Commands.Find(Guess + "/Select/btn" + answer + "/Button").GetComponent<Outline>().enabled;
    }

    static string Picture()
    {
        return Commands.Find(Guess + "/content").GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void LevelTwoSuccessAndSettleOpenTheGuessWithTipPictureAndThreeAnswers()
    {
        // Level 2's win opens the first guess with sprite guess1 and three hints, and the level
        // pref stays 2 while the guess is pending.
        Game.Start("level", 2);
        SettleSuccessTests.Play("Alpha3", "Alpha1");
        Game.Do("tap Canvas/Settle/Success/pointer/back", "wait 1");
        string guess = Game.Show(Guess);
        Assert.Contains("target/targetText: 猜一种水果", guess);
        Assert.Contains("btn1/Button/Text: 苹果", guess);
        Assert.Contains("btn2/Button/Text: 香蕉", guess);
        Assert.Contains("btn3/Button/Text: 西瓜", guess);
        Assert.Contains("nameBg/tip/Text: x3", guess);
        Assert.Equal("guess1", Picture());
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
    }

    [Fact]
    public void HintOutlinesTheRightAnswerFreeThreeTimesThenByAdForFourMore()
    {
        // With hint at 1, the tap uses the last free hint: answer 1 is outlined and the count
        // drops to x0.
        Game.Start("level", 2, "inMini2", 1, "hint", 1);
        Game.Do("tap Canvas/Main/startGame", "wait 1", "tap " + Guess + "/nameBg/tip");
        Assert.True(Outlined(1));
        Assert.False(Outlined(2) || Outlined(3));
        Assert.Contains("tip/Text: x0", Game.Show(Guess));

        // With hint at 0 the tip shows its ad mark. The ad grants four hints and one is spent at
        // once, so 4 - 1 leaves 3 and the normal icon returns.
        Game.Start("level", 2, "inMini2", 1, "hint", 0);
        Game.Do("tap Canvas/Main/startGame", "wait 1");
        Assert.True(Game.Active(Guess + "/nameBg/tip/ad"));
        Assert.False(Outlined(1));
        Game.Do("tap " + Guess + "/nameBg/tip", "wait 0.5");
        Assert.True(Outlined(1));
        Assert.Contains("tip/Text: x3", Game.Show(Guess));
        Assert.Equal(3, PlayerPrefs.GetInt("hint"));
        Assert.True(Game.Active(Guess + "/nameBg/tip/normal"));
    }

    [Fact]
    public void RightAnswerSettlesThenOpensTheNextGuessOrTheNextLevel()
    {
        // Level 4 chains two guesses, answered by btn2 and btn3, each settled with claim. After
        // the last one the guess closes, Main shows level 5 and money is 30.
        Game.Start("level", 4);
        SettleSuccessTests.Play("Alpha1");
        Game.Do("tap Canvas/Settle/Success/pointer/back", "wait 1");
        Assert.Contains("targetText: 猜一种动物", Game.Show(Guess));
        Game.Do("tap " + Guess + "/Select/btn2/Button", "wait 6");
        Assert.True(Game.Active("Canvas/Settle/Success"));
        Game.Do("tap Canvas/Settle/Success/normal/claim", "wait 1");
        Assert.Contains("targetText: 猜一种颜色", Game.Show(Guess));
        Assert.Equal("guess3", Picture());
        Game.Do("tap " + Guess + "/Select/btn3/Button", "wait 6", "tap Canvas/Settle/Success/normal/claim", "wait 1");
        Assert.False(Game.Active(Guess));
        Assert.Contains("Canvas/Main/level: 第5关", Game.Show("Canvas/Main"));
        Assert.Equal(30, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void WrongAnswerFailsAndBackReplaysTheGuess()
    {
        // A wrong answer opens the fail settle and money goes from 20 to 0. Back closes the settle
        // and reopens the same guess with the wrong mark cleared.
        Game.Start("level", 2, "inMini2", 1, "money", 20);
        Game.Do("tap Canvas/Main/startGame", "wait 1", "tap " + Guess + "/Select/btn2/Button", "wait 6");
        Assert.True(Game.Active("Canvas/Settle/Fail"));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        Game.Do("tap Canvas/Settle/Fail/back", "wait 1");
        Assert.False(Game.Active("Canvas/Settle"));
        Assert.Contains("targetText: 猜一种水果", Game.Show(Guess));
        Assert.False(Game.Active(Guess + "/Select/btn2/Button/result"));
    }
}
