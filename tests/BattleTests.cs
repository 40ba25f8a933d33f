/*
 * Plays battle scenes through the Play and Engine helpers. It checks scoring, payouts, arrow
 * effects, aiming, the end panels and endless mode against the UI texts and UserData. Each test
 * starts from the menu with the given saved values, sets the mode and runs half a second so
 * BattleManager has spawned everyone. Ragdolls are often hit directly through HurtByArrow with
 * arrows built from the arrow table, without any flight.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests
{
    const string Over = "Canvas/LevelOverPanel/";
    const string Shot = "drag 960 540 828 408";

    static HeroRagdoll Hero
    {
        get { return BattleManager.Instance.HeroRagdoll; }
    }

    static EnemyRagdoll Enemy
    {
        // Finds any one enemy; with several alive, which one is returned is not fixed.
        get { return Object.FindObjectOfType<EnemyRagdoll>(); }
    }

    static void Battle(BattleMode mode, params object[] prefs)
    {
        Play.Menu(prefs);
        // Seeding after the menu and before the scene loads makes the enemies' first shot times
        // and aiming errors repeat from run to run.
        Random.InitState(1);
        UserData.Instance.mode = mode;
        SceneManager.LoadScene("Battle");
        Engine.Run(0.5f);
    }

    static Arrow NewArrow(int id)
    {
        ArrowRow row = TableManager.Instance.ArrowTable.GetRow(id);
        // The arrow is created at the prefab's own position and never launched; it only carries
        // its table row into HurtByArrow.
        Arrow a = Object.Instantiate(Resources.Load<GameObject>(row.Prefab)).GetComponent<Arrow>();
        a.Data = row;
        return a;
    }

    static Collider2D Part(Ragdoll r, string name)
    {
        return r.transform.Find("body/" + name).GetComponent<Collider2D>();
    }

    /// <summary>
    /// Hits the head with power 100 until the ragdoll dies, however much health it has.
    /// </summary>
    static void Kill(Ragdoll r)
    {
        while (!r.IsDead) r.HurtByArrow(NewArrow(-1), Part(r, "head"), 100);
    }

    [Fact]
    public void ALevelIsPlayedWonPaidAndTheNextOneOpens()
    {
        // Level 1 starting with 3 coins shows a reward of 22. After the win the coins are 3 + 22 =
        // 25 and maxLevel becomes 2, because this is a first clear.
        Battle(BattleMode.LEVEL, "coins", 3);
        Assert.Equal("第1关", Play.Text("Canvas/GamePanel/Title/TextTitle1"));
        Assert.Equal("本关奖励金币：22", Play.Text("Canvas/GamePanel/Arrows/CoinsDesc"));
        Assert.Equal("10", Play.Text("Canvas/GamePanel/Arrows/TextArrow1"));
        Assert.Equal("3", Play.Text("Canvas/GamePanel/Score/TextScore1"));
        Assert.True(Play.Active("Canvas/teach"));
        // After 5 idle seconds a hint text shows alongside the teaching overlay.
        Play.Do("wait 5");
        Assert.Equal("合理调整角度力度，可提高命中率！", Play.Text("Canvas/GamePanel/tishi"));

        // One dragged shot kills level 1's enemy within 4 seconds and uses one of the ten arrows.
        Play.Do(Shot, "wait 4");
        Assert.Equal("9", Play.Text("Canvas/GamePanel/Arrows/TextArrow1"));
        Assert.False(Play.Active("Canvas/teach"));
        Assert.True(Enemy.IsDead);
        Assert.Equal("闯关成功", Play.Text(Over + "TextTitle"));
        Assert.Equal(25, UserData.Instance.coins);
        Assert.Equal(2, UserData.Instance.maxLevel);
        // Next loads level 2 and has saved levelId as 2.
        Play.Do("click " + Over + "ButtonNext", "wait 1");
        Assert.Equal("第2关", Play.Text("Canvas/GamePanel/Title/TextTitle1"));
        Assert.Equal(2, PlayerPrefs.GetInt("levelId"));
    }

    [Fact]
    public void AClearedLevelPaysLessAndTheLastOffersOnlyTheMenu()
    {
        // Replaying level 45 with maxLevel 46 is not a first clear: starting from 0 coins it pays
        // NextCoins, and maxLevel stays 46. This level, which the test treats as the last, shows
        // no Next button.
        Battle(BattleMode.LEVEL, "maxLevel", 46, "levelId", 45);
        LevelRow last = TableManager.Instance.LevelTable.GetRow(45);
        Assert.Equal("本关奖励金币：" + last.NextCoins, Play.Text("Canvas/GamePanel/Arrows/CoinsDesc"));
        foreach (EnemyRagdoll e in Object.FindObjectsOfType<EnemyRagdoll>()) Kill(e);
        // Two seconds is longer than the 1.5-second panel delay, so the win panel is open.
        Play.Do("wait 2");
        Assert.Equal(last.NextCoins, UserData.Instance.coins);
        Assert.Equal(46, UserData.Instance.maxLevel);
        Assert.False(Play.Active(Over + "ButtonNext"));
        Play.Do("click " + Over + "ButtonMenu", "wait 1");
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ArrowsHurtHeadsTwiceAndKilledRagdollsFall()
    {
        Battle(BattleMode.LEVEL, "maxLevel", 20, "levelId", 20);
        EnemyRagdoll e = Enemy;
        // A leg hit with power 100 hurts without killing and moves the health bar's x scale to
        // between 6 and 7. A head hit of the same power then kills, and the scale reads 20.
        e.HurtByArrow(NewArrow(-1), Part(e, "legL"), 100);
        Assert.False(e.IsDead);
        Assert.Contains("hurt", e.GetComponent<Animator>().triggers);
        Assert.True(e.healthRedTFM.localScale.x > 6 && e.healthRedTFM.localScale.x < 7);
        Transform head = Part(e, "head").transform;
        e.HurtByArrow(NewArrow(-1), Part(e, "head"), 100);
        Assert.True(e.IsDead);
        Assert.Equal(20, e.healthRedTFM.localScale.x);
        float y = head.position.y;
        Play.Do("wait 1");
        // A second after death the head has dropped more than one unit, since the body is now
        // loose physics.
        Assert.True(head.position.y < y - 1);
    }

    [Fact]
    public void BombSlowAndFrostArrowsAct()
    {
        // This test relies on level 45 spawning at least three enemies, used as es[0], es[1] and
        // es[2].
        Battle(BattleMode.LEVEL, "maxLevel", 45, "levelId", 45);
        // Holding the mouse shows the hero's touch circle, and an arrow-3 hit on the hero hides
        // it.
        Input.SetMouse(new Vector3(960, 540, 0), true);
        Engine.Run(0.2f);
        Assert.True(Hero.touchCircleBegin.activeSelf);
        Hero.HurtByArrow(NewArrow(3), Part(Hero, "legL"), 100);
        Assert.False(Hero.touchCircleBegin.activeSelf);
        Input.SetMouse(new Vector3(960, 540, 0), false);

        EnemyRagdoll[] es = Object.FindObjectsOfType<EnemyRagdoll>();
        // Arrow 1 on a leg leaves es[0] alive, and 2.5 seconds later its health bar's x scale is
        // above 9.
        es[0].HurtByArrow(NewArrow(1), Part(es[0], "legL"), 100);
        Assert.False(es[0].IsDead);
        Play.Do("wait 2.5");
        Assert.True(es[0].healthRedTFM.localScale.x > 9);

        // Arrow 2 tints the head with slowingColor. The tint returns to headColor within 3.5
        // seconds, when EnemyRagdoll.Update ends the effect once effectTime runs out.
        es[1].HurtByArrow(NewArrow(2), Part(es[1], "legL"), 100);
        SpriteRenderer head = es[1].transform.Find("body/head").GetComponent<SpriteRenderer>();
        Assert.Equal(es[1].slowingColor, head.color);
        Play.Do("wait 3.5");
        Assert.Equal(es[1].headColor, head.color);

        // Arrow 3 switches the animator off and gives the head frozenColor.
        es[2].HurtByArrow(NewArrow(3), Part(es[2], "legL"), 100);
        Assert.False(es[2].GetComponent<Animator>().enabled);
        Assert.Equal(es[2].frozenColor, es[2].transform.Find("body/head").GetComponent<SpriteRenderer>().color);

    }

    [Fact]
    public void TheHeroAimsByDragAndCountsItsQuiver()
    {
        Battle(BattleMode.LEVEL);
        // A drag of about 14 pixels fires nothing and resets the animator; a longer drag fires one
        // arrow on the HeroArrow layer.
        Play.Do("drag 960 540 950 530");
        Assert.Equal(10, Hero.arrowNum);
        Assert.Contains("reset", Hero.GetComponent<Animator>().triggers);
        Play.Do("drag 960 540 800 380");
        Assert.Equal(9, Hero.arrowNum);
        Assert.Contains(Object.FindObjectsOfType<Arrow>(), a => a.gameObject.layer == LayerMask.NameToLayer("HeroArrow"));
        // After 8 seconds every earlier arrow has destroyed itself through its 8-second lifetime,
        // so with the quiver at 0 a new drag leaves no HeroArrow behind.
        Hero.arrowNum = 0;
        Play.Do("wait 8", "drag 960 540 800 380");
        Assert.DoesNotContain(Object.FindObjectsOfType<Arrow>(), a => a.gameObject.layer == LayerMask.NameToLayer("HeroArrow"));
    }

    [Fact]
    public void TheEnemiesShootBackAndADeadHeroIsRelivedForFortyCoins()
    {
        // Starting with 100 coins, the test waits up to 120 seconds for the enemies to kill the
        // hero. Reliving costs 40 coins (100 → 60) and logs the SDK FuHuo event.
        Battle(BattleMode.LEVEL, "coins", 100);
        for (int i = 0; i < 120 && !Hero.IsDead; i++) Play.Do("wait 1");
        Assert.True(Hero.IsDead);
        Play.Do("wait 2");
        Assert.Equal("<color=red>英 雄 战 死</color>", Play.Text(Over + "TextCoins"));
        Play.Do("click " + Over + "ButtonRelive");
        Assert.Equal(60, UserData.Instance.coins);
        Assert.False(Hero.IsDead);
        Assert.True(Play.Active("Canvas/GamePanel"));
        Assert.Contains("SDK FuHuo", Play.Log);
    }

    [Fact]
    public void AnEmptyQuiverIsSuppliedForTwentyCoinsOrSendsToTheStore()
    {
        // A supply costs 20 coins, taking 30 down to 10 and refilling the quiver to 10. The second
        // time, 10 coins are too few: a message shows, and after 1 second the Start scene opens on
        // the store panel.
        Battle(BattleMode.LEVEL, "coins", 30);
        Hero.arrowNum = 1;
        // A short shot with the last arrow empties the quiver; 5 seconds later the out-of-arrows
        // panel is showing.
        Play.Do("drag 960 540 900 480", "wait 5");
        Assert.Equal("<color=red>弹 药 耗 尽</color>", Play.Text(Over + "TextCoins"));
        Play.Do("click " + Over + "ButtonSupply");
        Assert.Equal(10, UserData.Instance.coins);
        Assert.Equal("10", Play.Text("Canvas/GamePanel/Arrows/TextArrow1"));

        Hero.arrowNum = 1;
        Play.Do("drag 960 540 900 480", "wait 5", "click " + Over + "ButtonSupply");
        Assert.Equal("金币不足，无法补给", Play.Text("Canvas/MessagePanel/TextTitle"));
        Play.Do("wait 1");
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
        Assert.True(Play.Active("Canvas/StorePanel"));
    }

    [Fact]
    public void PauseContinueMenuAndKeys()
    {
        Battle(BattleMode.LEVEL);
        // Space triggers jump and LeftControl triggers squat. Pause sets timeScale to 0 and
        // Continue sets it back to 1.
        Play.Do("key Space", "key LeftControl");
        Assert.Contains("jump", Hero.GetComponent<Animator>().triggers);
        Assert.Contains("squat", Hero.GetComponent<Animator>().triggers);
        Play.Do("click Canvas/GamePanel/ButtonPause");
        Assert.Equal(0, Time.timeScale);
        Assert.True(Play.Active("Canvas/PausePanel"));
        Play.Do("click Canvas/PausePanel/ButtonContinue");
        Assert.Equal(1, Time.timeScale);
        Play.Do("click Canvas/GamePanel/ButtonPause", "click Canvas/PausePanel/ButtonMenu", "wait 1");
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EndlessScoresEachKillAndKeepsTheBestScore()
    {
        // Endless mode starting with 50 coins: a kill pays 2 (→ 52) and raises the score to 1.
        // After the 1.5-second delay exactly one live enemy remains. Reliving then costs 40 (52 →
        // 12), and going back to the menu stores bestScore as 1.
        Battle(BattleMode.ENDLESS, "coins", 50);
        Assert.Equal("无尽模式", Play.Text("Canvas/GamePanel/Title/TextTitle1"));
        Kill(Enemy);
        Play.Do("wait 2");
        Assert.Equal("1", Play.Text("Canvas/GamePanel/Score/TextScore1"));
        Assert.Equal(52, UserData.Instance.coins);
        Assert.Single(Object.FindObjectsOfType<EnemyRagdoll>(), x => !x.IsDead);

        Kill(Hero);
        Play.Do("wait 2");
        Assert.Equal("当前得分: <color=#00EE00>1</color>", Play.Text("Canvas/EndlessOverPanel/TextScore"));
        Play.Do("click Canvas/EndlessOverPanel/ButtonRelive");
        Assert.Equal(12, UserData.Instance.coins);
        Assert.False(Hero.IsDead);
        Kill(Hero);
        Play.Do("wait 2", "click Canvas/EndlessOverPanel/ButtonMenu", "wait 1");
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerPrefs.GetInt("bestScore"));
    }
}
