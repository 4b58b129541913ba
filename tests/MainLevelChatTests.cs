/*
 * Follows a main level's chat from startGame to its end and checks the workbook data behind it.
 * Tests tap through Game.Do with waits that match the chat's message timing, read texts with
 * Game.Show, and finish levels with SettleSuccessTests.Play. The last test reads ExcelReader's
 * parsed trees and lists directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A main level's chat, from startGame through the replies to its end.
public class MainLevelChatTests
{
    [Fact]
    public void LevelSpendsPowerShowsGoalMessagesAndRepliesAndEndsInSuccess()
    {
        Game.Start();
        // Starting the level spends 14 power, taking a fresh 100 to 86.
        Game.Do("tap Canvas/Main/startGame", "wait 1.5");
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        Assert.Contains("target/targetText: 约她周末去看电影", Game.Show(Game.Chat));

        Game.Do("wait 4");
        string chat = Game.Show(Game.Chat);
        Assert.Contains("cellLeft(Clone)/Panel/textBg/Text: 在吗", chat);
        Assert.Contains("cellLeft(Clone)#2/Panel/textBg/Text: 周末有空吗", chat);
        Assert.Contains("Select1/content: 有空呀", chat);
        Assert.Contains("Select2/content: 周末要加班(说谎)", chat);

        // Alpha1 sends reply 1 as the player's right cell, and the other side shows its typing
        // state before answering. About five seconds later the level ends in success, which is
        // also logged as JSON.
        Game.Do("key Alpha1", "wait 0.7");
        Assert.Contains("cellRight(Clone)/Panel/textBg/Text: 有空呀", Game.Show(Game.Chat));
        Assert.Contains("nameBg/loading: 打字中", Game.Show(Game.Chat));
        Game.Do("wait 4.5");
        Assert.Contains("targetSuccess/targetText: 你赢了", Game.Show(Game.Chat));
        Assert.Contains("\"result\":\"success\"", Game.Log);
    }

    [Fact]
    public void OneReplyChoiceShowsOnlyTheMiddleReplyAndSameIsShownWithoutItsMark()
    {
        // Level 2 opens with a single reply shown only in Select3. Picking it brings back the two
        // replies in Select1 and Select2 and hides Select3.
        Game.Start("level", 2);
        Game.Do("tap Canvas/Main/startGame", "wait 6");
        Assert.True(Game.Active(Game.Chat + "/Select/Select3"));
        Assert.False(Game.Active(Game.Chat + "/Select/Select1") || Game.Active(Game.Chat + "/Select/Select2"));
        Assert.Contains("Select3/content: 还没呢", Game.Show(Game.Chat));

        Game.Do("key Alpha3", "wait 4");
        string chat = Game.Show(Game.Chat);
        Assert.Contains("cellRight(Clone)/Panel/textBg/Text: 还没呢", chat);
        Assert.Contains("Select1/content: 马上回来", chat);
        Assert.Contains("Select2/content: 在外面吃了", chat);
        Assert.False(Game.Active(Game.Chat + "/Select/Select3"));
    }

    /// <summary>
    /// Each row gives the level, the keys played in order, the expected end panel and its exact
    /// target text. Level 2 needs Alpha3 and then Alpha2.
    /// </summary>
    [Theory]
    [InlineData(1, "Alpha2", "Fail", "她觉得你在找借口")]
    [InlineData(4, "Alpha2", "Fail", "你输了")]
    [InlineData(3, "Alpha2", "Fail", "聊天聊死了")]
    [InlineData(2, "Alpha3 Alpha2", "Success", "妈妈很开心")]
    public void EndsInFailWithOrWithoutReasonDeadEndOrWhereTheLeftReplyLeads(int level, string keys, string end, string text)
    {
        Game.Start("level", level);
        SettleSuccessTests.Play(keys.Split(' '));
        // The end name selects the child targetFail or targetSuccess, and its Text must match
        // exactly.
        Assert.Equal(text, Commands.Find(Game.Chat + "/target" + end + "/targetText").GetComponent<Text>().text);
        Assert.True(Game.Active("Canvas/Settle/" + end));
    }

    [Fact]
    public void PhotoIsBlurredUntilAnAdIsWatched()
    {
        // Level 3's photo starts at alpha 0 behind the blur, and reply 1 carries an ad mark.
        // Tapping the blur plays a logged ad; afterwards the photo shows at alpha 1, the blur goes
        // clear, the mark goes away and blurPhoto_1 becomes 2.
        Game.Start("level", 3);
        Game.Do("tap Canvas/Main/startGame", "wait 7");
        string photo = Game.Chat + "/Scroll View/Viewport/Content/ChatContent/cellPhoto(Clone)/Panel/textBg/photo";
        Assert.Contains("photo/blur/text: 看视频查看原图", Game.Show(photo));
        Assert.Equal(0f, Commands.Find(photo).GetComponent<Image>().color.a);
        Assert.True(Game.Active(Game.Chat + "/Select/Select1/adImage"));

        Game.Do("tap " + photo + "/blur", "wait 1");
        Assert.Contains("\"ad_position\": \"查看头像\",\"ad_position_type\": \"\"", Game.Log);
        Assert.Equal(1f, Commands.Find(photo).GetComponent<Image>().color.a);
        Assert.Equal(0f, Commands.Find(photo + "/blur").GetComponent<Image>().color.a);
        Assert.False(Game.Active(Game.Chat + "/Select/Select1/adImage"));
        Assert.Equal(2, PlayerPrefs.GetInt("blurPhoto_1"));
    }

    [Fact]
    public void BackButtonLeavesTheLevelAndGivesThePowerBack()
    {
        Game.Start();
        // Leaving through back refunds the 14 power spent at start, returning it to 100.
        Game.Do("tap Canvas/Main/startGame", "wait 4", "tap " + Game.Chat + "/nameBg/back", "wait 1.5");
        Assert.Equal(100, PlayerPrefs.GetInt("power"));
        Assert.True(Game.Active("Canvas/Main"));
        Assert.False(Game.Active(Game.Chat));
        Assert.Contains("Canvas/Main/power/count: 100%", Game.Show("Canvas/Main"));
    }

    [Fact]
    public void WorkbooksAreReadIntoChatTreesAndGuesses()
    {
        Game.Start();
        ExcelReader excel = ExcelReader.Instance;
        // The root's left child holds reply 1 and its right child reply 2 with a _lie suffix.
        // Level 2's tree has no right child, matching its single reply.
        Tree.Node<string> root = excel.levelContent[0].Root();
        Assert.Equal("有空呀", root.LeftChild.Data);
        Assert.Equal("周末要加班_lie", root.RightChild.Data);
        Assert.Null(excel.levelContent[1].Root().RightChild);
        Assert.Equal(new[] { 0, 1, 0, 2, 0, 0, 0 }, excel.miniType.Select(t => t.Count));
        Assert.Equal(new[] { 2, 3 }, excel.miniLevel[3]);
        Assert.Equal(new[] { 1, 2, 3 }, excel.guessContent);
        // answer1 entries carry a _success suffix on the right answer, which hints outline as
        // answer 1.
        Assert.Equal("苹果_success", excel.answer1[0]);
    }
}
