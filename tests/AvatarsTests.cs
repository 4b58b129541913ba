/*
 * Drives the avatar screen through Game's typed commands and checks the results in PlayerPrefs and
 * on the UI. Each test starts from fresh PlayerPrefs with Game.Start and opens the screen through
 * Canvas/Main/touxiang. It then reads unlock flags back with UnlockedGold or sprite names with
 * SpriteAt, and the Pages path is the root of every page and of the Buy button. Buys and ad
 * unlocks only land after a wait, so the assertions follow the waits.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The avatars screen: pages, buying gold avatars, ad avatars, selecting one, the level-3 guide.
public class AvatarsTests
{
    const string Pages = "Canvas/Touxiang/Scroll View/Viewport/Content";

    /// <summary>
    /// Checks the gold keys unlockTouxiang1_1 to unlockTouxiang1_9 and returns, in ascending order,
    /// the indices stored as 1. A key never set reads 0 from PlayerPrefs.GetInt, so an empty array
    /// means nothing has been bought.
    /// </summary>
    static int[] UnlockedGold()
    {
        return Enumerable.Range(1, 9).Where(i => PlayerPrefs.GetInt("unlockTouxiang1_" + i) == 1).ToArray();
    }

    /// <summary>
    /// Game.Active allows Commands.Find to give null, so a missing node or Image fails the test
    /// with an exception rather than with an assertion.
    /// </summary>
    static string SpriteAt(string path)
    {
        return Commands.Find(path).GetComponent<Image>().sprite.name;
    }

    [Fact]
    public void FreeGoldAvatarIsBoughtSelectedAndShownInChats()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/touxiang", "tap " + Pages + "/Buy", "wait 3");
        // The test does not fix which index the free buy unlocks, so it takes whichever single one
        // was set. Assert.Single fails if none or several were set.
        int index = Assert.Single(UnlockedGold());

        // Page 1 holds the gold avatars, so the child named by the bought index is the one to
        // select.
        Game.Do("tap " + Pages + "/1/" + index + "/Image");
        Assert.Equal(index, PlayerPrefs.GetInt("touxiangIndex"));
        Assert.Equal("gold" + index, SpriteAt("Canvas/Touxiang/curTouxiang"));

        // Key Alpha1 sends reply 1, so the player's own message appears as cellRight(Clone), and
        // its avatar must carry the selected sprite.
        Game.Do("tap Canvas/Touxiang/back", "wait 1", "tap Canvas/Main/startGame", "wait 5", "key Alpha1", "wait 0.5");
        Assert.Equal("gold" + index, SpriteAt(Game.Chat + "/Scroll View/Viewport/Content/ChatContent/cellRight(Clone)/touxiangMask/touxiang"));
    }

    [Fact]
    public void PricesRiseAndShortGoldIsRefused()
    {
        // With 50 gold, the first buy is free and the second costs 50, leaving 0. The third,
        // priced 100, must be refused with both gold and the unlock count unchanged.
        Game.Start("money", 50);
        Game.Do("tap Canvas/Main/touxiang");
        Assert.Contains("Buy/price: 免费", Game.Show(Pages));
        Game.Do("tap " + Pages + "/Buy", "wait 3");
        Assert.Contains("Buy/price: 50", Game.Show(Pages));
        Game.Do("tap " + Pages + "/Buy", "wait 3");
        Assert.Contains("Buy/price: 100", Game.Show(Pages));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        Assert.Equal(2, UnlockedGold().Length);

        Game.Do("tap " + Pages + "/Buy");
        Assert.Contains("金币不足", Game.Show("Canvas/TipPop"));
        Assert.Equal(2, UnlockedGold().Length);
    }

    [Fact]
    public void FreeAvatarIsBoughtBelowZeroGold()
    {
        // Negative gold must not block the free first buy, and that buy must leave the balance at
        // exactly -20.
        Game.Start("money", -20);
        Game.Do("tap Canvas/Main/touxiang", "tap " + Pages + "/Buy", "wait 3");
        Assert.Single(UnlockedGold());
        Assert.Equal(-20, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void BuyingWhenAllGoldAvatarsAreUnlockedIsRefused()
    {
        // Builds the flat key/value list Game.Start expects: all nine gold flags set to 1, then
        // money 500, so a refusal shows as the balance staying at 500.
        Game.Start(Enumerable.Range(1, 9).SelectMany(i => new object[] { "unlockTouxiang1_" + i, 1 }).Concat(new object[] { "money", 500 }).ToArray());
        Game.Do("tap Canvas/Main/touxiang", "tap " + Pages + "/Buy");
        Assert.Contains("头像已全解锁", Game.Show("Canvas/TipPop"));
        Assert.Equal(500, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void AdAvatarIsUnlockedByAnAdAndLockedOnesAreRefused()
    {
        Game.Start();
        // Nothing is unlocked on a fresh start, so tapping 1/1 is refused and touxiangIndex keeps
        // its default of 0.
        Game.Do("tap Canvas/Main/touxiang", "tap " + Pages + "/1/1/Image");
        Assert.Contains("头像未解锁", Game.Show("Canvas/TipPop"));
        Assert.NotNull(Commands.Find("Canvas/TipPop/tip").GetComponent<Text>().font);
        Assert.Equal(0, PlayerPrefs.GetInt("touxiangIndex"));

        // The flag is still 0 right after the tap and only reads 1 after a one-second wait, so the
        // ad unlock completes later.
        Game.Do("tap " + Pages + "/2/3/Image");
        Assert.Equal(0, PlayerPrefs.GetInt("unlockTouxiang2_3"));
        Game.Do("wait 1");
        Assert.Equal(1, PlayerPrefs.GetInt("unlockTouxiang2_3"));
        Assert.False(Game.Active(Pages + "/2/3/ad"));
        // Unlocking also selects the avatar: the page becomes 2 and the current sprite becomes
        // ad3.
        Assert.Equal(2, PlayerPrefs.GetInt("touxiangPage"));
        Assert.Equal("ad3", SpriteAt("Canvas/Touxiang/curTouxiang"));
    }

    [Fact]
    public void PagesTurnByPointButtonsAndBySwipes()
    {
        Game.Start();
        Game.Do("tap Canvas/Main/touxiang");
        Assert.True(Game.Active("Canvas/Touxiang/ChangePoint/1/green"));
        Game.Do("tap Canvas/Touxiang/ChangePoint/3", "wait 1");
        Assert.True(Game.Active("Canvas/Touxiang/ChangePoint/3/green"));
        Assert.False(Game.Active("Canvas/Touxiang/ChangePoint/1/green"));
        // With point 3 chosen, the scroll rect rests at about two thirds, compared to three
        // decimal places.
        Assert.Equal(0.666f, Commands.Find("Canvas/Touxiang/Scroll View").GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);

        // Starting from page 1, a -200 drag moves on to page 2. A drag of 50 is too short and
        // leaves page 2 in place, and a drag of 200 returns to page 1.
        Game.Do("tap Canvas/Touxiang/ChangePoint/1", "wait 1", "drag Canvas/Touxiang/Scroll View -200", "wait 1");
        Assert.True(Game.Active("Canvas/Touxiang/ChangePoint/2/green"));
        Game.Do("drag Canvas/Touxiang/Scroll View 50", "wait 1");
        Assert.True(Game.Active("Canvas/Touxiang/ChangePoint/2/green"));
        Game.Do("drag Canvas/Touxiang/Scroll View 200", "wait 1");
        Assert.True(Game.Active("Canvas/Touxiang/ChangePoint/1/green"));
    }

    [Fact]
    public void LevelThreeGuideLeadsToTheAvatarsAndTheFreeBuy()
    {
        // Alpha3 and then Alpha1 win this level's chat. Leaving the success settle must set
        // TouxiangGuide1 and raise the guide.
        Game.Start("level", 2, "miniIndex2", 2);
        Game.Do("tap Canvas/Main/startGame", "wait 5", "key Alpha3", "wait 4", "key Alpha1", "wait 10",
            "tap Canvas/Settle/Success/pointer/back", "wait 1.5");
        Assert.Equal(1, PlayerPrefs.GetInt("TouxiangGuide1"));
        Assert.True(Game.Active("Canvas/Guide"));

        // The first Guide tap opens the avatar screen with the guide still shown. The second makes
        // the free buy, seen as one unlocked gold avatar after the wait.
        Game.Do("tap Canvas/Guide");
        Assert.True(Game.Active("Canvas/Touxiang"));
        Assert.True(Game.Active("Canvas/Guide"));
        Game.Do("tap Canvas/Guide", "wait 3");
        Assert.Single(UnlockedGold());
    }
}
