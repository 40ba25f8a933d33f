/*
 * Drives an enemy ragdoll. Its health and shooting interval come from its level row, and it counts
 * down freeze and slow effects. Whenever its shooting timer runs out, it aims at a fixed 35° and
 * fires a lob calculated to land on the hero's body. Its death is reported to BattleManager, which
 * counts the kill.
 */
using UnityEngine;

public class EnemyRagdoll : Ragdoll
{
    public LevelRow Level { get; set; }
    private const float shootAngle = 35f;
    private const float shootError = 0.25f;

    private float shootTimer;

    public override void Appear()
    {
        base.Appear();
        maxHealth = Level.EnemyHealth;
        currentHealth = maxHealth;
        RefreshHealth();
        // The first shot comes after 70–100% of the level's interval, so enemies spawned together
        // do not fire together; later shots wait the full interval.
        shootTimer = Level.ShootTime * Random.Range(0.7f, 1f);
    }

    private void Update()
    {
        if (isFrozen || isSlowing)
        {
            // When effectTime runs out, both effects end together. The head colour returns and the
            // animator restarts, unless the enemy died meanwhile.
            if (effectTime > 0.0001f)
            {
                effectTime -= Time.deltaTime;
            }
            else
            {
                isFrozen = false;
                isSlowing = false;
                headRender.color = headColor;
                effectTime = 0;
                if (!IsDead)
                {
                    amtr.enabled = true;
                }
            }
        }
        HeroRagdoll hero = BattleManager.Instance.HeroRagdoll;
        // An enemy stops shooting when it is dead or frozen, has no arrow prefab, the hero is
        // missing or dead, or the game is over; a slowed enemy counts down at half speed.
        if (IsDead || isFrozen || !arrowPrefab || !hero || hero.IsDead || BattleManager.Instance.gameOver) return;
        shootTimer -= Time.deltaTime * (isSlowing ? 0.5f : 1);
        if (shootTimer > 0) return;
        shootTimer = Level.ShootTime;
        amtr.SetTrigger("aim");
        armTFM.eulerAngles = new Vector3(0, 0, 180 - shootAngle);
        aimingRate = 1;
        Shoot();
    }

    public override void AddPhysArrow()
    {
        var pa = Instantiate(arrowPrefab, arrowTFM.position, arrowTFM.rotation);
        pa.layer = LayerMask.NameToLayer("EnemyArrow");
        Rigidbody2D rb = pa.GetComponent<Rigidbody2D>();
        Vector2 d = BattleManager.Instance.HeroRagdoll.transform.Find("body").position - arrowTFM.position;
        float a = shootAngle * Mathf.Deg2Rad;
        float g = -Physics2D.gravity.y * rb.gravityScale;
        float dx = Mathf.Abs(d.x);
        // Launch speed for a fixed angle a, a horizontal distance dx and a height difference d.y
        // is v² = g·dx² / (2·cos²a·(dx·tan a − d.y)). With g = 9.81, a = 35°, dx = 10 and d.y = 0,
        // v² ≈ 981 / 9.39 ≈ 104, so v ≈ 10.2. The last factor is held at least 0.1 when the target
        // is at or above the line of the shot.
        float speed = Mathf.Sqrt(g * dx * dx / (2 * Mathf.Cos(a) * Mathf.Cos(a) * Mathf.Max(0.1f, dx * Mathf.Tan(a) - d.y)));
        // A random error of up to ±25% is then applied to the speed.
        speed *= 1 + Random.Range(-shootError, shootError);
        Arrow arrow = pa.GetComponent<Arrow>();
        arrow.Data = arrowRow;
        // The direction points left and up, since the hero stands to the left. A force of
        // speed·mass/fixedDeltaTime, applied over one physics step, changes the velocity by that
        // speed.
        arrow.Shoot(new Vector2(-Mathf.Cos(a), Mathf.Sin(a)) * speed * rb.mass / Time.fixedDeltaTime);
        amtr.SetTrigger("shoot");
    }

    protected override void Die()
    {
        base.Die();
        BattleManager.Instance.OnEnemyDie(this);
    }
}
