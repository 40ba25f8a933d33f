/*
 * xUnit tests that drive the menu of the Start scene the way a player would. Each test first calls
 * Play.Menu, which wipes the saved player and the engine state, writes the given key, value pairs
 * to PlayerPrefs and logs in to reach the menu. The test then sends text commands (click, toggle,
 * type, wait) through Play.Do and checks UI objects found by slash paths, along with
 * UserData.Instance and PlayerPrefs. Every test shares static singletons and the same loaded
 * scene, so they only pass in sequence, and test parallelization is turned off for the assembly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Text of the message panel, where the refusals and results checked below appear.
    /// </summary>
    const string Msg = "Canvas/MessagePanel/TextMessage";
    /// <summary>
    /// The three list prefixes end in a slash so that an item name can be appended directly.
    /// </summary>
    const string Heroes = "Canvas/HeroPanel/Scroll View/Viewport/Content/";
    const string Arrows = "Canvas/ArrowPanel/Scroll View/Viewport/Content/";
    const string Store = "Canvas/StorePanel/Scroll View/Viewport/Content/";

    /// <summary>
    /// Rebuilds the number shown by a panel's coin digits. Each active image's sprite name, minus
    /// the Level_g prefix, is one digit, and it is prepended to the result, so golds holds the
    /// lowest digit first. For 345, the active sprites end in 5, 4 and 3, giving "345". Inactive
    /// images are skipped. A sprite name shorter than the prefix would make Substring throw.
    /// </summary>
    static string Digits(string panel)
    {
        string s = "";
        foreach (Image i in Play.Go(panel + "/ImageCoins").GetComponent<CoinsContainer>().golds)
        {
            if (i.gameObject.activeSelf) s = i.sprite.name.Substring("Level_g".Length) + s;
        }
        return s;
    }

    [Fact]
    public void TheMenuShowsCoinsBestScoreSoundInfoAndQuits()
    {
        Play.Menu("coins", 345, "bestScore", 12);
        Assert.Equal("345", Digits("Canvas/ModePanel"));
        Assert.Equal("最高得分: 12", Play.Text("Canvas/MenuPanel/TextBest"));
        // The More button must follow the SDK flag, whatever that flag returns.
        Assert.Equal(SDK.IsShowMoreGame(), Play.Active("Canvas/MenuPanel/ButtonMore"));

        Assert.True(Play.Go("Canvas/MenuPanel/ToggleSound").GetComponent<Toggle>().isOn);
        // Muting must survive a reload of the Start scene. Engine.Run lets the reload finish
        // before the toggle is read again.
        Play.Do("toggle Canvas/MenuPanel/ToggleSound");
        Assert.True(AudioManager.Instance.SoundMute);
        SceneManager.LoadScene("Start");
        Engine.Run(0.5f);
        Assert.False(Play.Go("Canvas/MenuPanel/ToggleSound").GetComponent<Toggle>().isOn);

        Play.Do("click Canvas/MenuPanel/ButtonInfo");
        Assert.True(Play.Active("Canvas/InfoPanel"));
        Play.Do("click Canvas/InfoPanel/Close");
        Assert.False(Play.Active("Canvas/InfoPanel"));
        // Quitting only sets Engine.Quitting, which lets the test keep running.
        Play.Do("click Canvas/MenuPanel/ButtonQuite");
        Assert.True(Engine.Quitting);
    }

    [Fact]
    public void EndlessIsLockedUntilLevelTenIsPassed()
    {
        // A fresh player has no maxLevel, so endless mode is locked and the hero panel must stay
        // closed.
        Play.Menu();
        Play.Do("click Canvas/MenuPanel/ButtonMode");
        Assert.True(Play.Active("Canvas/ModePanel/ButtonEndless/ImageLock"));
        Play.Do("click Canvas/ModePanel/ButtonEndless");
        Assert.Equal("打通第十个关卡就可以解锁无尽模式啦。", Play.Text(Msg));
        Assert.False(Play.Active("Canvas/HeroPanel"));

        // Menu resets everything again, so this is a new player whose maxLevel is past ten.
        Play.Menu("maxLevel", 11);
        Play.Do("click Canvas/MenuPanel/ButtonMode");
        Assert.False(Play.Active("Canvas/ModePanel/ButtonEndless/ImageLock"));
        Play.Do("click Canvas/ModePanel/ButtonEndless");
        Assert.True(Play.Active("Canvas/HeroPanel"));
        Assert.Equal(BattleMode.ENDLESS, UserData.Instance.mode);
    }

    [Fact]
    public void LevelsAreListedLockedAndSelectable()
    {
        // levelId is the stored selection. Item i stands for level i + 1, so the previous
        // highlight is on items[17].
        Play.Menu("maxLevel", 20, "levelId", 18);
        Play.Do("click Canvas/MenuPanel/ButtonMode", "click Canvas/ModePanel/ButtonLevel", "wait 2");
        UILevelItem[] items = Play.Go("Canvas/LevelPanel").GetComponentsInChildren<UILevelItem>();
        // One list item per row of the level table.
        Assert.Equal(TableManager.Instance.LevelTable.RowCount, items.Length);
        Assert.Equal(-1920, Play.Go("Canvas/LevelPanel/Scroll View/Viewport/Content").GetComponent<RectTransform>().anchoredPosition.x);
        // items[20] is level 21, which is beyond maxLevel 20, so it is locked.
        Assert.True(items[20].IsLocked && items[20].transform.Find("ImageLock").gameObject.activeSelf);

        // Invoking onClick directly skips the command layer. A locked level leaves levelId at 18.
        items[20].GetComponent<Button>().onClick.Invoke();
        Assert.Equal("关卡锁住了。", Play.Text(Msg));
        Assert.Equal(18, UserData.Instance.levelId);
        items[2].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(3, UserData.Instance.levelId);
        Assert.True(items[2].selectedImg.activeSelf);
        Assert.False(items[17].selectedImg.activeSelf);
    }

    [Fact]
    public void HeroesAreChosenBoughtOnceAndTheBattleStarts()
    {
        // The coin checks imply that hero [1] costs 100: 150 − 100 = 50, while hero [2] costs more
        // than 150.
        Play.Menu("coins", 150);
        Play.Do("click Canvas/MenuPanel/ButtonMode", "click Canvas/ModePanel/ButtonLevel", "click Canvas/LevelPanel/ButtonHero", "wait 1");
        // With no heroId saved, the first hero starts selected.
        Assert.True(Play.Go(Heroes + "HeroItem(Clone)").GetComponent<UIHeroItem>().IsSelected);

        Play.Do("click " + Heroes + "HeroItem(Clone)[2]/ButtonPrice");
        Assert.Equal("金币不足，您不能使用这个英雄。", Play.Text(Msg));
        Play.Do("click Canvas/MessagePanel/ButtonOK", "click " + Heroes + "HeroItem(Clone)[1]/ButtonPrice");
        Assert.True(Play.Active("Canvas/ConfirmPanel"));
        Play.Do("click Canvas/ConfirmPanel/Confirm");
        Assert.Equal(50, UserData.Instance.coins);
        Assert.Equal(11, UserData.Instance.heroId);
        // The purchase is written to PlayerPrefs at once, not only to UserData.
        Assert.Equal(50, PlayerPrefs.GetInt("coins"));

        // Owned heroes are not charged again. Selecting the first and then the second leaves 50
        // coins and hero 11.
        Play.Do("click " + Heroes + "HeroItem(Clone)/ButtonPrice", "click " + Heroes + "HeroItem(Clone)[1]/ButtonPrice");
        Assert.Equal(50, UserData.Instance.coins);
        Assert.Equal(11, UserData.Instance.heroId);

        Play.Do("click Canvas/HeroPanel/ButtonBack");
        Assert.True(Play.Active("Canvas/LevelPanel"));
        // A battle starts from the arrow panel, which is reached through the hero panel.
        Play.Do("click Canvas/LevelPanel/ButtonHero", "click Canvas/HeroPanel/ButtonArrow", "click Canvas/ArrowPanel/ButtonStart", "wait 1");
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ArrowsAreRefusedOrBought()
    {
        // owning the hero of the first paid row does not give the arrow of the first paid row
        Play.Menu("coins", 250, "items", TableManager.Instance.HeroTable.GetRows()[1].Id.ToString());
        Play.Do("click Canvas/MenuPanel/ButtonMode", "click Canvas/ModePanel/ButtonLevel", "click Canvas/LevelPanel/ButtonHero",
            "click Canvas/HeroPanel/ButtonArrow", "wait 1");
        // 250 coins is short for arrow [2]. Buying arrow [1] leaves 50 coins, so it costs 200.
        Play.Do("click " + Arrows + "ArrowItem(Clone)[2]/ButtonPrice");
        Assert.Equal("金币不足，您不能使用这个箭矢。", Play.Text(Msg));
        Play.Do("click " + Arrows + "ArrowItem(Clone)[1]/ButtonPrice", "click Canvas/ConfirmPanel/Confirm");
        Assert.Equal(50, UserData.Instance.coins);
        Assert.Equal(1, UserData.Instance.arrowId);
        Assert.Contains(1, UserData.Instance.items);
        Play.Do("click Canvas/ArrowPanel/ButtonBack");
        Assert.True(Play.Active("Canvas/HeroPanel"));
    }

    [Fact]
    public void TheStoreSellsThroughTheBilling()
    {
        // Play.Start sets PayAnswer to Fail, so this purchase fails and the coins stay at 0.
        Play.Menu();
        Play.Do("click Canvas/MenuPanel/ButtonStore", "wait 1");
        Assert.True(Play.Active(Store + "item5"));
        Play.Do("click " + Store + "item1/ButtonPrice");
        Assert.Equal("<color=red>购买失败。</color>", Play.Text(Msg));
        Assert.Equal(0, UserData.Instance.coins);

        // Payment must succeed before the click. Afterwards item5 is gone from the store and the
        // mode panel shows.
        PlatformPlugins.PayAnswer = PayResult.Success;
        Play.Do("click Canvas/MessagePanel/ButtonOK", "click " + Store + "item5/ButtonPrice");
        Assert.Equal(TableManager.Instance.StoreTable.GetRow(5).Coins, UserData.Instance.coins);
        Assert.False(SDK.yifenqian);
        Assert.Null(Play.Go(Store + "item5"));
        Assert.True(Play.Active("Canvas/ModePanel"));
    }

    [Fact]
    public void TheRankPlacesThePlayer()
    {
        Play.Menu("bestScore", 1000);
        Play.Do("click Canvas/MenuPanel/ButtonRank", "wait 2");
        RankRow[] rows = TableManager.Instance.RankTable.GetRows();
        // The player ranks just above the first row scoring under 1000, counted from 1. If no row
        // scores lower, FindIndex returns −1, place becomes 0 and shown[−1] throws.
        int place = System.Array.FindIndex(rows, r => r.Score < 1000) + 1;
        UIRankItem[] shown = Play.Go("Canvas/RankPanel/Scroll View/Viewport/Content").GetComponentsInChildren<UIRankItem>();
        Assert.Equal("1", shown[0].transform.Find("TextRank").GetComponent<Text>().text);
        Assert.Equal("我", shown[place - 1].transform.Find("TextUID").GetComponent<Text>().text);
        Assert.Equal(place.ToString(), shown[place - 1].transform.Find("TextRank").GetComponent<Text>().text);
        Assert.Equal(place.ToString(), Play.Text("Canvas/RankPanel/MyRank/Rank"));
        Assert.Equal("1000", Play.Text("Canvas/RankPanel/MyRank/TextScore"));
        // Clicking the player's own row narrows the list to a single item.
        Play.Do("click Canvas/RankPanel/MyRank/Bg", "wait 2");
        Assert.Single(Play.Go("Canvas/RankPanel/Scroll View/Viewport/Content").GetComponentsInChildren<UIRankItem>());
        // Two Menu clicks are needed from the narrowed view to get back to the menu.
        Play.Do("click Canvas/RankPanel/ButtonMenu", "click Canvas/RankPanel/ButtonMenu");
        Assert.True(Play.Active("Canvas/MenuPanel"));
    }

    [Fact]
    public void ShareGivesCoinsOnceADay()
    {
        Scenes.Setup();
        Play.Menu();
        Play.Do("click Canvas/MenuPanel/ButtonShare", "wait 1");
        // The first share gives 20 coins. A second share in the same run is refused and adds
        // nothing.
        Assert.Equal("<color=#FF8C00>分享成功,获得20金币</color>", Play.Text(Msg));
        Assert.Equal(20, UserData.Instance.coins);
        Play.Do("click Canvas/MenuPanel/ButtonShare", "wait 1");
        Assert.Equal("<color=red>已达今日分享上限，无法继续获得金币</color>", Play.Text(Msg));
        Assert.Equal(20, UserData.Instance.coins);
    }

    [Fact]
    public void TheNicknameIsSentAndShown()
    {
        Play.Menu();
        // Change with an empty field leaves the panel open.
        Play.Do("click Canvas/MenuPanel/nickname", "click Canvas/NickNamePanel/Change");
        Assert.True(Play.Active("Canvas/NickNamePanel"));
        // Once a name is typed, Change closes the panel and the menu label shows the new name.
        Play.Do("type Canvas/NickNamePanel/InputField 小明", "click Canvas/NickNamePanel/Change", "wait 1");
        Assert.False(Play.Active("Canvas/NickNamePanel"));
        Assert.Equal("小明", Play.Text("Canvas/MenuPanel/nickname/Text"));
    }
}
