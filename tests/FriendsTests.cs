/*
 * Exercises the friends list and each way a friend unlocks: gold, an ad, a count of avatars, a
 * level reached, a guide and the settle offer. Cells are found by their clone path, with #n
 * suffixes in list order. ChatToSuccess plays a friend's chat to a win, so intimacy and gold can
 * be read from PlayerPrefs keys named after each friend. The last two tests call FriendsManager
 * directly to check the rotation of level friends and the map tip.
 */
using UnityEngine;
using Xunit;

// The friends list, its unlock ways, the friends' chats and intimacy, the guide and the level friends.
public class FriendsTests
{
    // The cells, newest first: 晚晚, 莎莎, 小黑, 小白, 冰冰.
    const string Cell = "Canvas/Friends/Scroll View/Viewport/listBg/friendCell(Clone)";
    /// <summary>
    /// Each name aliases one cell path: the bare path is the first clone and #2 to #5 are the later
    /// ones, in the order above. Reordering the list therefore breaks every alias.
    /// </summary>
    const string Wanwan = Cell, Shasha = Cell + "#2", Xiaohei = Cell + "#3", Xiaobai = Cell + "#4", Bingbing = Cell + "#5";

    /// <summary>
    /// Opens the cell's chat, waits for the messages, sends reply 1 and waits long enough for the
    /// winning settle.
    /// </summary>
    static void ChatToSuccess(string cell)
    {
        Game.Do("tap " + cell + "/btn/chat", "wait 5", "key Alpha1", "wait 9");
    }

    [Fact]
    public void GoldUnlocksXiaobaiAndHerChatRaisesIntimacy()
    {
        // 150 gold covers the 100 unlock and leaves 50. Reaching intimacy 100 in her chat then
        // pays 100, so money ends at 150.
        Game.Start("money", 150);
        Game.Do("tap Canvas/Main/friends");
        Assert.Contains(Xiaobai + "/unlockContent/gold/content: 只需100即可成为好友", Game.Show("Canvas/Friends"));

        Game.Do("tap " + Xiaobai + "/btn/unlock");
        Assert.Contains("添加好友成功!", Game.Show("Canvas/TipPop"));
        Assert.Contains("Canvas/Friends/gold/count: 50", Game.Show("Canvas/Friends"));

        Game.Do("tap " + Xiaobai + "/btn/chat", "wait 5");
        Assert.Contains("cellLeft(Clone)/Panel/textBg/Text: 你好呀", Game.Show(Game.Chat));
        Game.Do("key Alpha1", "wait 9");
        string list = Game.Show("Canvas/Friends");
        Assert.Contains(Xiaobai + "/content/intimacy(Clone): 好感度+100", list);
        Assert.Contains(Xiaobai + "/content/count: 100", list);
        Assert.Equal(150, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void GoldUnlockRefusedWhenShort()
    {
        // 99 is one short of the 100 price, so the refusal must leave both money and unlock_小白
        // untouched.
        Game.Start("money", 99);
        Game.Do("tap Canvas/Main/friends", "tap " + Xiaobai + "/btn/unlock");
        Assert.Contains("金币不足", Game.Show("Canvas/TipPop"));
        Assert.Equal(99, PlayerPrefs.GetInt("money"));
        Assert.Equal(0, PlayerPrefs.GetInt("unlock_小白"));
    }

    [Fact]
    public void AdUnlocksXiaoheiAndOpensHerChat()
    {
        Game.Start();
        // The flag is 0 right after the tap and 1 two seconds later, when the list closes and her
        // chat opens.
        Game.Do("tap Canvas/Main/friends", "tap " + Xiaohei + "/btn/unlock");
        Assert.Equal(0, PlayerPrefs.GetInt("unlock_小黑"));
        Game.Do("wait 2");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_小黑"));
        Assert.False(Game.Active("Canvas/Friends"));
        Assert.Contains("nameBg/name: 小黑", Game.Show(Game.Chat));
    }

    [Fact]
    public void AvatarCountUnlocksShashaAtThreeAvatars()
    {
        // Two ad avatars are preset, so the counter shows 2/3 and the button is not interactable.
        // One free gold buy on the avatar screen later makes it 3/3.
        Game.Start("unlockTouxiang2_1", 1, "unlockTouxiang2_2", 1);
        Game.Do("tap Canvas/Main/friends");
        Assert.Contains(Shasha + "/btn/unlock/icon: 2/3", Game.Show("Canvas/Friends"));
        // Game.Do returns what the tap printed, which here reports a button that is not
        // interactable instead of tapping it.
        Assert.Contains("not interactable", Game.Do("tap " + Shasha + "/btn/unlock"));

        Game.Do("tap Canvas/Friends/back", "wait 1", "tap Canvas/Main/touxiang", "tap Canvas/Touxiang/Scroll View/Viewport/Content/Buy",
            "wait 3", "tap Canvas/Touxiang/back", "wait 1", "tap Canvas/Main/friends");
        Assert.Contains(Shasha + "/btn/unlock/icon: 3/3", Game.Show("Canvas/Friends"));
        Game.Do("tap " + Shasha + "/btn/unlock");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_莎莎"));
        Assert.True(Game.Active(Shasha + "/btn/chat"));
    }

    [Fact]
    public void LevelFiveUnlocksWanwan()
    {
        // At level 4 the cell asks for one more level and its button is inert. A fresh Start at
        // level 5 makes the unlock available.
        Game.Start("level", 4);
        Game.Do("tap Canvas/Main/friends");
        Assert.Contains(Wanwan + "/unlockContent/icon/content: 再通过1关即可成为好友", Game.Show("Canvas/Friends"));
        Assert.Contains("not interactable", Game.Do("tap " + Wanwan + "/btn/unlock"));

        Game.Start("level", 5);
        Game.Do("tap Canvas/Main/friends");
        Assert.Contains(Wanwan + "/unlockContent/icon/content: 你有新的好友", Game.Show("Canvas/Friends"));
        Game.Do("tap " + Wanwan + "/btn/unlock");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_晚晚"));
        Assert.True(Game.Active(Wanwan + "/btn/chat"));
    }

    [Fact]
    public void BingbingsLastLevelMakesIntimacy100AndPays100Gold()
    {
        // Intimacy rises 50 per win. The first win gives 50 and no gold. The second reaches 100,
        // pays 100 gold and swaps the chat button for finish.
        Game.Start("unlock_冰冰", 1);
        Game.Do("tap Canvas/Main/friends");
        ChatToSuccess(Bingbing);
        Assert.Equal(50, PlayerPrefs.GetInt("intimacy_冰冰"));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));

        ChatToSuccess(Bingbing);
        Assert.Equal(100, PlayerPrefs.GetInt("intimacy_冰冰"));
        Assert.Equal(100, PlayerPrefs.GetInt("money"));
        Assert.True(Game.Active(Bingbing + "/btn/finish"));
        Assert.False(Game.Active(Bingbing + "/btn/chat"));
    }

    [Fact]
    public void LevelTwoGuideUnlocksBingbingAndOpensHerChat()
    {
        Game.Start();
        // Winning the first level and leaving the settle raises the guide, and map point 5 shows a
        // three-levels-to-go tip.
        Game.Do("tap Canvas/Main/startGame", "wait 5", "key Alpha1", "wait 10", "tap Canvas/Settle/Success/pointer/back", "wait 1.5");
        Assert.True(Game.Active("Canvas/Guide"));
        Assert.Contains("再过3关后解锁新好友", Game.Show("Canvas/Main/map/5"));

        Game.Do("tap Canvas/Guide");
        Assert.True(Game.Active("Canvas/Friends"));
        Assert.True(Game.Active(Bingbing + "/guideMask"));
        // The second Guide tap, on the masked cell, unlocks 冰冰 and opens her chat.
        Game.Do("tap Canvas/Guide", "wait 5");
        Assert.Equal(1, PlayerPrefs.GetInt("unlock_冰冰"));
        Assert.Contains("nameBg/name: 冰冰", Game.Show(Game.Chat));
    }

    [Fact]
    public void FriendTakenFromTheSettleOfferIsShownAsAFriendEvenWhenHerChatFails()
    {
        // After a win the settle offers a friend. Taking her and losing her chat with Alpha2 must
        // still leave 小黑 listed with chat shown and unlock hidden.
        Game.Start("levelPassCount", 1);
        SettleSuccessTests.Play("Alpha1");
        Game.Do("tap Canvas/Settle/Success/friendCell/btn/unlock", "wait 6", "key Alpha2", "wait 10");
        Assert.True(Game.Active(Xiaohei + "/btn/chat"));
        Assert.False(Game.Active(Xiaohei + "/btn/unlock"));
    }

    [Fact]
    public void LevelFriendsTakeTurnsAndSkipFinishedOnes()
    {
        Game.Start();
        // Each call alternates between the two level friends, starting from 十九.
        Assert.Equal("十九", FriendsManager.Instance.GetLevelFriends());
        Assert.Equal("小黑", FriendsManager.Instance.GetLevelFriends());
        Assert.Equal("十九", FriendsManager.Instance.GetLevelFriends());

        // With 十九's intimacy at 100 she is skipped, so every call returns 小黑.
        Game.Start("intimacy_十九", 100);
        Assert.Equal("小黑", FriendsManager.Instance.GetLevelFriends());
        Assert.Equal("小黑", FriendsManager.Instance.GetLevelFriends());
    }

    [Fact]
    public void MapPointTellsWhenTheNextLevelFriendComes()
    {
        // At level 3 the tip on map point 5 counts two levels left.
        Game.Start("level", 3);
        Assert.Contains("map/5/LevelFriendsUnlockTipPoint/Text: 再过2关后解锁新好友", Game.Show("Canvas/Main/map"));

        Game.Start("level", 5);
        // Game.Active also returns false for a path that is not found, so this passes whether the
        // tip is hidden or absent.
        Assert.False(Game.Active("Canvas/LevelFriendsUnlockTipPoint"));
    }
}
