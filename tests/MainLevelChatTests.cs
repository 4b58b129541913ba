using UnityEngine;
using Xunit;

// Job 2: a main level's chat, from startGame through the replies to its end.
public class MainLevelChatTests
{
    [Fact]
    public void LevelSpendsPowerShowsGoalMessagesAndRepliesAndEndsInSuccess()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/startGame", "wait 1.5");
        Assert.Equal(86, PlayerPrefs.GetInt("power"));
        Assert.Contains("target/targetText: 约她周末去看电影", Game.Show(Game.Chat));

        Game.Do("wait 4");
        string chat = Game.Show(Game.Chat);
        Assert.Contains("cellLeft(Clone)/Panel/textBg/Text: 在吗", chat);
        Assert.Contains("cellLeft(Clone)#2/Panel/textBg/Text: 周末有空吗", chat);
        Assert.Contains("Select1/content: 有空呀", chat);
        Assert.Contains("Select2/content: 周末要加班(说谎)", chat);

        Game.Do("key Alpha1", "wait 0.7");
        Assert.Contains("cellRight(Clone)/Panel/textBg/Text: 有空呀", Game.Show(Game.Chat));
        Assert.Contains("nameBg/loading: 打字中", Game.Show(Game.Chat));
        Game.Do("wait 4.5");
        Assert.Contains("targetSuccess/targetText: 你赢了", Game.Show(Game.Chat));
        Assert.Contains("\"result\":\"success\"", Game.Log);
    }
}
