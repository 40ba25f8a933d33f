/*
 * Runs one battle scene. It spawns the hero and enemies from prefabs, set up from the level table
 * and the saved UserData, then counts kills and coins, decides the win or loss and opens the end
 * panels after a short delay. Ragdolls report back through OnEnemyDie, OnHeroDie and
 * OnHeroNoArrow. Relive and Supply clear gameOver and rerun the win check. In endless mode no
 * level row is loaded, and each kill pays two coins and brings a new enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BattleManager : MonoBehaviour
{
    public static BattleManager Instance { get; private set; }
    public LevelRow levRow;
    public HeroRagdoll HeroRagdoll { get; private set; }
    public bool gameOver;
    public int score;
    public int coins;
    private const int endlessKillCoins = 2;
    private const float panelDelay = 1.5f;

    private List<EnemyRagdoll> enemies = new List<EnemyRagdoll>();

    private bool Endless
    {
        get { return UserData.Instance.mode == BattleMode.ENDLESS; }
    }

    void Awake()
    {
        Instance = this;
        // In endless mode levRow is not loaded here.
        if (!Endless)
        {
            levRow = TableManager.Instance.LevelTable.GetRow(UserData.Instance.levelId);
        }
    }

    void Start()
    {
        SpawnHero();
        int n = Endless ? 1 : levRow.Enemies;
        for (int i = 0; i < n; i++)
        {
            // Enemies stand four units apart from x = 12, so a level with three enemies places
            // them at 12, 16 and 20, while the hero stands at -18.
            SpawnEnemy(12 + i * 4);
        }
    }

    private Transform Spawn(string path, float x)
    {
        // Every prefab appears at y = -10; callers search the returned root for the named ragdoll
        // child.
        return Instantiate(Resources.Load<GameObject>(path), new Vector3(x, -10, 0), Quaternion.identity).transform;
    }

    private void SpawnHero()
    {
        HeroRagdoll = Spawn("Prefab/Hero", -18).Find("Heroragdoll").GetComponent<HeroRagdoll>();
        HeroRagdoll.Data = TableManager.Instance.HeroTable.GetRow(UserData.Instance.heroId);
        HeroRagdoll.arrowId = UserData.Instance.arrowId;
        // Endless mode gives 99999 arrows; otherwise the hero gets the level's quota, which is
        // also shown on the UI.
        HeroRagdoll.arrowNum = Endless ? 99999 : levRow.Arrows;
        HeroRagdoll.Appear();
        UIBattle.Instance.SetArrows(HeroRagdoll.arrowNum);
    }

    private void SpawnEnemy(float x)
    {
        EnemyRagdoll e = Spawn("Prefab/Enemy", x).Find("Enemyragdoll").GetComponent<EnemyRagdoll>();
        var table = TableManager.Instance.LevelTable;
        // In endless mode the enemy's level row rises with the score and is capped at the row
        // count. Score 0 or 1 gives row 1, score 5 gives row 3, and with 45 rows a score of 100
        // still gives row 45.
        e.Level = Endless ? table.GetRow(Mathf.Min(score / 2 + 1, table.RowCount)) : levRow;
        e.arrowId = e.Level.EnemyArrow;
        e.Appear();
        enemies.Add(e);
    }

    private IEnumerator Later(float t, UnityAction a)
    {
        yield return new WaitForSeconds(t);
        a();
    }

    /// <summary>
    /// Adds to both the battle's coin count and the saved total and saves at once; it also
    /// refreshes the score display.
    /// </summary>
    private void Pay(int n)
    {
        coins += n;
        UserData.Instance.coins += n;
        UserData.Instance.SaveData();
        UIBattle.Instance.SetScore(score);
    }

    public void OnEnemyDie(EnemyRagdoll e)
    {
        enemies.Remove(e);
        score++;
        if (Endless)
        {
            Pay(endlessKillCoins);
            UIBattle.Instance.ChangeCoinsShow();
            // The dead enemy's prefab root is removed after 5 seconds, and 1.5 seconds after the
            // kill a replacement spawns at a random x between 12 and 20.
            Destroy(e.transform.parent.gameObject, 5f);
            StartCoroutine(Later(panelDelay, () => SpawnEnemy(Random.Range(12f, 20f))));
        }
        else
        {
            CheckWin();
        }
    }

    private void CheckWin()
    {
        // Wins only in level mode, only once, and only when no enemy is left. Relive and Supply
        // call this too, because the last enemy may have died while gameOver was set, and
        // OnEnemyDie's check would then have returned early.
        if (Endless || gameOver || enemies.Count > 0) return;
        gameOver = true;
        // A first clear is a level id at or above maxLevel: it unlocks the next level and pays
        // Coins. Replaying a cleared level pays NextCoins instead.
        bool first = levRow.Id >= UserData.Instance.maxLevel;
        if (first)
        {
            UserData.Instance.maxLevel = levRow.Id + 1;
        }
        Pay(first ? levRow.Coins : levRow.NextCoins);
        StartCoroutine(Later(panelDelay, () => UIBattle.Instance.ShowLevelPanel(true, false, score, coins)));
    }

    public void OnHeroDie()
    {
        // In level mode, once every enemy is gone, the hero's death is ignored and the win panel
        // stands.
        if (!Endless && enemies.Count == 0) return;
        gameOver = true;
        StartCoroutine(Later(panelDelay, () =>
        {
            if (Endless)
            {
                UIBattle.Instance.ShowEndlessPanel(score, coins);
            }
            else
            {
                UIBattle.Instance.ShowLevelPanel(false, true, score, coins);
            }
        }));
    }

    public void OnHeroNoArrow()
    {
        // Ends the battle only when the quiver is really empty and nothing ended it first; this
        // panel opens at once, without the delay.
        if (gameOver || HeroRagdoll.arrowNum > 0) return;
        gameOver = true;
        UIBattle.Instance.ShowLevelPanel(false, false, score, coins);
    }

    public void Relive()
    {
        UserData.Instance.SaveData();
        // The old hero's whole prefab is destroyed and a new one is spawned, which also resets its
        // arrow count to the level or endless quota.
        Destroy(HeroRagdoll.transform.parent.gameObject);
        SpawnHero();
        HeroRagdoll.Relive();
        gameOver = false;
        CheckWin();
    }

    public void Supply()
    {
        UserData.Instance.SaveData();
        // Refills the hero with the level's arrow quota and reopens play.
        HeroRagdoll.Supply(levRow.Arrows);
        gameOver = false;
        CheckWin();
    }
}
