/*
 * Shared body logic for archer ragdolls, hero and enemy alike. Appear caches the arm, bow, arrow
 * and string transforms and starts asynchronous loads of blood effects, sounds and the arrow
 * prefab. The touch methods then turn a drag into aimingRate, sample the aiming clip and shoot on
 * release. HurtByArrow applies arrow damage, plays hurt or death feedback, hands the body to
 * physics on death, and starts delayed-damage, slow or freeze effects whose timer subclasses run
 * down. Asset fields stay null until their load callback fires.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ragdoll : MonoBehaviour
{
    protected Animator amtr;

    protected Vector2 startPosition;
    protected Vector2 endPosition;
    protected Vector2 touchPoint;

    /// <summary>
    /// Seconds of slow or freeze left. Hits add to it, so two 3-second slows give 6.
    /// </summary>
    protected float effectTime;

    /// <summary>
    /// Draw strength from 0 to 1; it is also the time at which the aiming clip is sampled.
    /// </summary>
    public float aimingRate { get; protected set; }
    public bool IsDead { get; protected set; }
    public Transform RagdollTFM { get; protected set; }

    public AnimationClip aimingClip;
    protected Transform armTFM;
    protected Transform bowTFM;
    public Transform arrowTFM;
    protected SpriteRenderer arrowImg;
    public Transform healthGreenTFM;
    public Transform healthRedTFM;

    protected Transform bowString1;
    protected Transform bowString2;
    /// <summary>
    /// Rest pose of both bow strings, captured in Appear and restored by ResetBowString on death.
    /// </summary>
    private Vector3 bowString1Position;
    private Vector3 bowString2Position;
    private Vector3 bowString1Rotation;
    private Vector3 bowString2Rotation;
    private Vector3 bowString1Scale;
    private Vector3 bowString2Scale;

    protected GameObject arrowPrefab;
    protected GameObject prefabBloodMin;
    protected GameObject prefabBloodMiddle;
    protected GameObject prefabBloodMax;

    protected GameObject prefabPlayerBloodMin;
    protected GameObject prefabPlayerBloodMiddle;
    protected GameObject prefabPlayerBloodMax;

    protected AudioClip soundAiming;
    protected AudioClip soundShoot;
    protected AudioClip soundDamage1;
    protected AudioClip soundDamage2;

    /// <summary>
    /// Frozen blocks starting or moving a drag; sleeping is the post-shot cooldown that blocks
    /// every touch step.
    /// </summary>
    protected bool isFrozen;
    protected bool isSlowing;
    protected bool isSleeping;

    protected SpriteRenderer headRender;
    /// <summary>
    /// Defaults; HeroRagdoll overwrites health, aiming speed, head crit and power from its data
    /// row.
    /// </summary>
    protected int maxHealth = 2;
    protected int currentHealth = 2;
    protected float speedAiming = 1;
    protected float sleepingTime = 0.5f;
    protected int headCrit = 2;
    public int arrowId = 1;
    protected int maxPower = 1000;
    public Color headColor = Color.black;
    public Color slowingColor = Color.green;
    public Color frozenColor = Color.white;
    public ArrowRow arrowRow { get; protected set; }

    public virtual void Appear()
    {
        RagdollTFM = transform;
        // The prefab is expected to contain these exact child paths; the bow lookup feeds the
        // arrow and string lookups below.
        armTFM = RagdollTFM.Find("body/arms");
        bowTFM = RagdollTFM.Find("body/arms/armLT/armLB/bow");
        arrowTFM = bowTFM.Find("arrow");
        arrowImg = arrowTFM.GetComponent<SpriteRenderer>();
        bowString1 = bowTFM.Find("bowString1");
        bowString2 = bowTFM.Find("bowString2");
        bowString1Position = bowString1.localPosition;
        bowString2Position = bowString2.localPosition;
        bowString1Rotation = bowString1.localEulerAngles;
        bowString2Rotation = bowString2.localEulerAngles;
        bowString1Scale = bowString1.localScale;
        bowString2Scale = bowString2.localScale;
        amtr = GetComponent<Animator>();
        headRender = RagdollTFM.Find("body/head").GetComponent<SpriteRenderer>();
        headRender.color = headColor;

        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood01", (obj) =>
        {
            prefabBloodMin = obj;
        });
        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood02", (obj) =>
        {
            prefabBloodMiddle = obj;
        });
        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood03", (obj) =>
        {
            prefabBloodMax = obj;
        });

        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood01Player", (obj) =>
        {
            prefabPlayerBloodMin = obj;
        });
        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood02Player", (obj) =>
        {
            prefabPlayerBloodMiddle = obj;
        });
        ResManager.Instance.LoadAsync<GameObject>("Prefab/Blood03Player", (obj) =>
        {
            prefabPlayerBloodMax = obj;
        });
        ResManager.Instance.LoadAsync<AudioClip>("AudioClip/aiming", (obj) =>
        {
            soundAiming = obj;
        });
        ResManager.Instance.LoadAsync<AudioClip>("AudioClip/shoot", (obj) =>
        {
            soundShoot = obj;
        });
        ResManager.Instance.LoadAsync<AudioClip>("AudioClip/damage1", (obj) =>
        {
            soundDamage1 = obj;
        });
        ResManager.Instance.LoadAsync<AudioClip>("AudioClip/damage2", (obj) =>
        {
            soundDamage2 = obj;
        });
        // arrowId picks the ArrowTable row whose Damage, DelayDamage, SlowTime and FrozenTime
        // drive HurtByArrow on the target. TableManager must have loaded its tables first.
        arrowRow = TableManager.Instance.ArrowTable.GetRow(arrowId);
        ResManager.Instance.LoadAsync<GameObject>(arrowRow.Prefab, (obj) =>
        {
            arrowPrefab = obj;
        });
        // The health bar lives on a Platform sibling under the ragdoll's parent, not inside the
        // ragdoll.
        healthGreenTFM = RagdollTFM.parent.Find("Platform/Health/SpriteGreen");
        healthRedTFM = RagdollTFM.parent.Find("Platform/Health/BloodMask");
        RefreshHealth();
    }

    protected virtual bool TouchBegin(Vector2 point)
    {
        // A drag cannot start while cooling down, dead, frozen, or with the game paused at time
        // scale 0.
        if (isSleeping || IsDead || Time.timeScale == 0 || isFrozen)
        {
            return false;
        }
        aimingRate = 0;
        // Clearing leftover reset and shoot triggers keeps a pending release animation from firing
        // over the new aim.
        amtr.ResetTrigger("reset");
        amtr.ResetTrigger("shoot");
        amtr.SetTrigger("aim");
        // Start and end coincide, so the first Aiming call sees a zero-length drag.
        startPosition = point;
        endPosition = point;
        Aiming();
        return true; ;
    }

    protected virtual bool TouchMove(Vector2 point)
    {
        if (isSleeping || isFrozen)
        {
            return false;
        }
        if (IsDead) return false;
        endPosition = point;
        Aiming();
        return true;
    }

    protected virtual bool TouchEnd(Vector2 point)
    {
        // Release is refused only during cooldown or after death; frozen is not checked here.
        if (isSleeping)
        {
            return false;
        }
        if (IsDead) return false;
        endPosition = point;
        Aiming();
        Shoot();
        return true;
    }

    protected virtual void Aiming()
    {
        // Poses the body by sampling aimingClip at aimingRate seconds.
        aimingClip.SampleAnimation(gameObject, aimingRate);
    }

    protected void Shoot()
    {
        AudioManager.Instance.PlaySound(soundShoot, gameObject);
        amtr.ResetTrigger("aim");
        // Draws under 0.2 fire nothing and play the reset animation. Stronger draws go to
        // AddPhysArrow, which subclasses override to spawn the arrow.
        if (aimingRate < 0.2f)
        {
            amtr.SetTrigger("reset");
        }
        else
        {
            AddPhysArrow();
        }
        // The arm and draw strength are reset after every release, whether or not an arrow was
        // fired.
        armTFM.eulerAngles = Vector3.zero;
        aimingRate = 0;
    }

    public virtual void AddPhysArrow()
    {
        // The base version only re-enables the animator; HeroRagdoll's override replaces it
        // without calling it.
        amtr.enabled = true;
    }
    /// <summary>
    /// 添加弓箭的物理效果
    /// </summary>
    public void AddBowForce(Vector2 bowForce, Vector2 arrowForce)
    {
        if (bowTFM)
        {
            // A new Rigidbody2D is added on each call, so the bow and arrow drop as loose physics
            // pieces.
            Rigidbody2D bowRigidbody2D = bowTFM.gameObject.AddComponent<Rigidbody2D>();
            bowRigidbody2D.AddForce(bowForce);
        }
        if (arrowTFM)
        {
            Rigidbody2D arrowRigidbody2D = arrowTFM.gameObject.AddComponent<Rigidbody2D>();
            arrowRigidbody2D.AddForce(arrowForce);
        }
    }

    protected void RefreshHealth()
    {
        if (healthGreenTFM && healthRedTFM)
        {
            // The bar is 20 units long. At 1 of 2 health, the red mask is scaled to 10 and placed
            // at x 0.5, the health fraction.
            float line = 20f;
            float greenLength = (currentHealth / (float)maxHealth) * line;
            float redLength =line - greenLength;
            healthRedTFM.localPosition = new Vector3(currentHealth / (float)maxHealth, healthRedTFM.localPosition.y, healthRedTFM.localPosition.z);
            healthRedTFM.localScale = new Vector3(redLength, healthRedTFM.localScale.y, healthRedTFM.localScale.z);
        }
    }

    public virtual void HurtByArrow(Arrow arrow, Collider2D colider, float power)
    {
        if (IsDead) return;
        bool isHead = false;
        // A head hit is detected by the collider's object name and multiplies damage by headCrit.
        // Damage 1 with headCrit 2 removes 2, enough to kill at the default 2 health.
        if (colider.gameObject.name == "head")
        {

            isHead = true;
            currentHealth -= arrow.Data.Damage * headCrit;
        }
        else
        {
            currentHealth -= arrow.Data.Damage;
        }
        if (currentHealth <= 0)
        {
            Die();
            ResetBowString();

            AudioManager.Instance.PlaySound(soundDamage2, gameObject);
            // On death the PhysicsController above, if any, takes over. The struck part is pushed
            // along the arrow's direction with the arrow's power, and the bow and arrow each get a
            // seventh of it.
            PhysicsController pc = gameObject.GetComponentInParent<PhysicsController>();
            if (pc)
            {
                pc.EnablePhysic();
            }
            colider.GetComponent<Rigidbody2D>().AddForce(arrow.transform.right * power);

            AddBowForce(arrow.transform.right * power / 7,arrow.transform.right * power / 7);
        }
        else
        {
            AudioManager.Instance.PlaySound(soundDamage1, gameObject);
            if (amtr)
            {
                amtr.SetTrigger("hurt");
            }
        }
        // Blood uses the already reduced health, so a killing body hit picks the middle effect.
        RefreshHealth();
        AddBloodEffect(isHead, colider.transform.position, arrow.gameObject.transform.eulerAngles);

        // Only one arrow effect applies per hit, in this order: delayed damage (only if the target
        // survived), then slow, then freeze.
        if (!IsDead && arrow.Data.DelayDamage > 0)
        {
            DOVirtual.DelayedCall(2.0f, () =>
            {
                // Two seconds later a blast effect appears on the arrow, and DelayDamage is taken
                // if the target is still alive. Death is then handled the same way, minus the push
                // forces.
                ResManager.Instance.LoadAsync<GameObject>("Prefab/BoomEffect", (obj) =>
                {
                    var eff = Instantiate(obj).transform;
                    eff.SetParent(arrow.transform);
                    eff.localPosition = Vector3.zero;
                    eff.localScale = Vector3.one;
                    eff.localRotation = Quaternion.identity;
                    Destroy(eff.gameObject, 3f);
                });

                if (!IsDead)
                {
                    currentHealth -= arrow.Data.DelayDamage;
                    if (currentHealth <= 0)
                    {
                        Die();
                        ResetBowString();
                        amtr.Stop();
                        amtr.enabled = false;
                        AudioManager.Instance.PlaySound(soundDamage2, gameObject);
                        PhysicsController pc = gameObject.GetComponentInParent<PhysicsController>();
                        if (pc)
                        {
                            pc.EnablePhysic();
                        }
                    }
                    RefreshHealth();
                }
            });
        }
        else if (arrow.Data.SlowTime > 0)
        {
            effectTime += arrow.Data.SlowTime;
            isSlowing = true;
            headRender.color = slowingColor;
        }
        else if (arrow.Data.FrozenTime > 0)
        {
            effectTime += arrow.Data.FrozenTime;
            headRender.color = frozenColor;
            isFrozen = true;
            amtr.enabled = false;
            amtr.ResetTrigger("hurt");

            if (GetType() == typeof(HeroRagdoll))
            {
                // Only an exact HeroRagdoll calls the delegate that HeroRagdoll.Appear registered,
                // which hides its aiming circles.
                UIBattle.UIBattleHideTouch();
            }
        }
    }


    IEnumerator DelayDamageCo(Arrow arrow)
    {
        yield return new WaitForSeconds(1);


    }
    protected virtual void Die()
    {
        currentHealth = 0;
        IsDead = true;
    }

    private void AddBloodEffect(bool isHead, Vector3 pos, Vector3 rot)
    {
        Debug.Log("name:" + transform.name);
        // The object name decides between enemy and player blood. Head hits use the largest
        // effect, killing hits the middle one and others the smallest, each turned 130 degrees
        // from the arrow and removed after 7 seconds. Nothing spawns until all three prefabs have
        // loaded.
        if (transform.name == "Enemyragdoll") //怪兽特效
        {
            if (prefabBloodMax && prefabBloodMiddle && prefabBloodMin)
            {
                rot = new Vector3(rot.x, rot.y, rot.z + 130);
                GameObject bloodObj;
                if (isHead)
                {
                    bloodObj = Instantiate(prefabBloodMax, pos, Quaternion.Euler(rot));
                }
                else if (currentHealth <= 0)
                {
                    bloodObj = Instantiate(prefabBloodMiddle, pos, Quaternion.Euler(rot));
                }
                else
                {
                    bloodObj = Instantiate(prefabBloodMin, pos, Quaternion.Euler(rot));
                }
                if (bloodObj)
                {
                    Destroy(bloodObj, 7);
                }
            }
        }
        else //玩家特效
        { if (prefabPlayerBloodMax && prefabPlayerBloodMiddle && prefabPlayerBloodMin)
            {
                rot = new Vector3(rot.x, rot.y, rot.z + 130);
                GameObject bloodObj;
                if (isHead)
                {
                    bloodObj = Instantiate(prefabPlayerBloodMax, pos, Quaternion.Euler(rot));
                }
                else if (currentHealth <= 0)
                {
                    bloodObj = Instantiate(prefabPlayerBloodMiddle, pos, Quaternion.Euler(rot));
                }
                else
                {
                    bloodObj = Instantiate(prefabPlayerBloodMin, pos, Quaternion.Euler(rot));
                }
                if (bloodObj)
                {
                    Destroy(bloodObj, 7);
                }
            }
        }
    }

    /// <summary>
    /// 恢复初始位置
    /// </summary>
    private void ResetBowString()
    {
        bowString1.localPosition = bowString1Position;
        bowString2.localPosition = bowString2Position;
        bowString1.localEulerAngles = bowString1Rotation;
        bowString2.localEulerAngles = bowString2Rotation;
        bowString1.localScale = bowString1Scale;
        bowString2.localScale = bowString2Scale;
    }
    /// <summary>
    /// 设置对象忽略物理碰撞
    /// </summary>
    public void IgnorePhysics()
    {
        ResetLayer(gameObject, LayerMask.NameToLayer("IgnoreAllExceptGround"));
    }

    /// <summary>
    /// 设置对象忽略物理碰撞
    /// </summary>
    private void ResetLayer(GameObject obj, int newLayer)
    {
        // Recurses through every child, so the whole hierarchy moves to the new layer.
        if (obj)
        {
            obj.layer = newLayer;
            foreach (Transform i in obj.transform)
            {
                ResetLayer(i.gameObject, newLayer);
            }
        }
    }

    /// <summary>
    /// 屏幕上的世界位置
    /// </summary>
    public static Vector3 WorldPositionOnPlane(Vector3 screenPoint, float z)
    {
        // Intersects the camera ray through the screen point with the plane at depth z facing
        // along world forward, and returns the point at the distance Raycast reports.
        Ray ray = Camera.main.ScreenPointToRay(screenPoint);
        Plane xy = new Plane(Vector3.forward, new Vector3(0, 0, z));
        float distance;
        xy.Raycast(ray, out distance);
        return ray.GetPoint(distance);

    }

    public static float NormalizeAngle(float angle)
    {
        // Brings an angle into 0 to 360, keeping 360 itself: 370 gives 10 and -90 gives 270.
        while (angle > 360)
        {
            angle -= 360;
        }
        while (angle < 0)
        {
            angle += 360;
        }
        return angle;
    }

    /// <summary>
    /// Converts radians to degrees; ToRadius below does the reverse.
    /// </summary>
    public static float ToAngle(float radius)
    {
        return radius * 180 / Mathf.PI;
    }

    public static float ToRadius(float angle)
    {
        return angle * Mathf.PI / 180;
    }
}
