/*
 * Player archer built on Ragdoll. Appear copies stats from a HeroRow, LateUpdate turns mouse drags
 * into an aim angle and draw strength, and AddPhysArrow fires physical arrows while counting down
 * the supply. Touch circles and a line show the drag, and they hide on a shot, on death, or on a
 * freezing hit through a delegate registered on UIBattle. Update runs down the slow and freeze
 * timer that Ragdoll.HurtByArrow starts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HeroRagdoll : Ragdoll
{
    public GameObject touchCircleBegin;
    public GameObject touchCircleEnd;
    private Sprite shou_sp1;
    private Sprite shou_sp2;

    private Animator scarf;
    private LineRenderer touchesLineRenderer;
    private string arrowPath = "Texture2D/Arrow";
    public HeroRow Data { get; set; }

    /// <summary>
    /// Arrows left; it stays 9999 until Supply sets a real count.
    /// </summary>
    public int arrowNum = 9999;

    public override void Appear()
    {
        // The base call sets arrowImg and the other transforms, so it has to come before arrowImg
        // is used below.
        base.Appear();
        Texture2D a = (Texture2D)Resources.Load("Texture2D/1");
        Texture2D b = (Texture2D)Resources.Load("Texture2D/2");
        shou_sp1 = Sprite.Create(a, new Rect(0, 0, a.width, a.height), Vector2.zero);
        shou_sp2 = Sprite.Create(b, new Rect(0, 0, b.width, b.height), Vector2.zero);
        maxHealth = Data.Health;
        currentHealth = maxHealth;
        speedAiming = Data.AimingSpeed;
        headCrit = Data.HeadCrit;
        maxPower = Data.MaxPower;
        // The arrow sprite path is the folder prefix joined with arrowId; for example, arrowId 3
        // gives Texture2D/Arrow3.
        arrowImg.sprite = Resources.Load<Sprite>(arrowPath + arrowId.ToString());
        var scarfTFM = transform.Find("body/Scarf");
        if (scarfTFM)
        {
            scarf = scarfTFM.GetComponent<Animator>();
        }
        if (touchCircleEnd)
        {
            touchesLineRenderer = touchCircleEnd.GetComponent<LineRenderer>();
        }

        UIBattle.UIBattleHideTouch = HideTouchCircle;
    }

    /// <summary>
    /// 到达补给点
    /// </summary>
    /// <param name="arrows"></param>
    public void Supply(int arrows)
    {
        // Supply replaces the arrow count rather than adding to it, and it restores full health.
        arrowNum = arrows;
        currentHealth = maxHealth;
        RefreshHealth();
        UIBattle.Instance.SetArrows(arrows);
        ResManager.Instance.LoadAsync<GameObject>("Prefab/SupplyEffect", (obj) =>
        {
            var eff = Instantiate(obj).transform;
            eff.SetParent(RagdollTFM);
            eff.localPosition = Vector3.zero;
            eff.localScale = Vector3.one;
            eff.localRotation = Quaternion.identity;
            Destroy(eff.gameObject, 3f);
        });
    }
    /// <summary>
    /// 复活
    /// </summary>
    public void Relive()
    {
        ResManager.Instance.LoadAsync<GameObject>("Prefab/ReliveEffect", (obj) =>
        {
            var eff = Instantiate(obj).transform;
            eff.SetParent(RagdollTFM);
            eff.localPosition = Vector3.zero;
            eff.localScale = Vector3.one;
            eff.localRotation = Quaternion.identity;
            Destroy(eff.gameObject, 3f);
        });
    }

    private void LateUpdate()
    {
        if (IsDead) return;
        if (BattleManager.Instance.gameOver) return;
        // While frozen, input is ignored. Once Update clears the freeze, the animator that the
        // freezing hit disabled is switched back on here.
        if (!isFrozen)
        {
            amtr.enabled = true;
        }
        else
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            amtr.SetTrigger("jump");
        }

        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            amtr.SetTrigger("squat");
        }
        if (Input.GetMouseButtonDown(0))
        {
            TouchBegin(WorldPositionOnPlane(Input.mousePosition, 0));
        }
        else if (Input.GetMouseButton(0))
        {
            // The aim end point chases the cursor at speedAiming units per second, cut to 10%
            // while slowed. With speedAiming 5 at 50 fps it moves 0.1 units a frame, or 0.01 when
            // slowed.
            float speedChange = isSlowing ? 0.1f : 1;
            touchPoint = WorldPositionOnPlane(Input.mousePosition, 0);
            endPosition = Vector2.MoveTowards(endPosition,touchPoint,speedAiming * speedChange * Time.deltaTime);
            TouchMove(endPosition);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            float speedChange = isSlowing ? 0.1f : 1;
            touchPoint = WorldPositionOnPlane(Input.mousePosition, 0);
            endPosition = Vector2.MoveTowards(endPosition, touchPoint, speedAiming *speedChange *Time.deltaTime);
            // Release fires from the smoothed end point, not from the cursor; then all drag points
            // are cleared for the next press.
            TouchEnd(endPosition);
            startPosition = Vector2.zero;
            endPosition = Vector2.zero;
            touchPoint = Vector2.zero;
        }
    }
    protected override bool TouchBegin(Vector2 point)
    {
        // Circles are shown only when the base accepted the touch, so a touch refused while
        // sleeping, dead, paused or frozen shows nothing.
        if (base.TouchBegin(point))
        {
            if (touchCircleBegin && touchCircleEnd)
            {
                touchCircleBegin.SetActive(true);
                touchCircleEnd.SetActive(true);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    protected override bool TouchEnd(Vector2 point)
    {
        if (base.TouchEnd(point))
        {
            if (touchCircleBegin && touchCircleEnd)
            {
                touchCircleBegin.SetActive(false);
                touchCircleEnd.SetActive(false);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    protected override void Aiming()
    {
        if (!touchCircleBegin || !touchCircleEnd || !touchCircleBegin.activeSelf || !touchCircleEnd.activeSelf)
        {
            return;
        }

        RefreshTouchCircles();

        // raw points from where the drag started to where it is now. Its direction, turned by 180
        // degrees, becomes the arm angle: dragging straight left gives atan2 180, so 0 degrees
        // (arm level). The result is clamped to ±60.
        Vector2 raw = endPosition - startPosition;
        float angle = NormalizeAngle(ToAngle(Mathf.Atan2(raw.y, raw.x))) - 180;
        angle = Mathf.Clamp(angle, -60, 60);
        armTFM.eulerAngles = new Vector3(0, 0, angle);
        // Draw strength grows with drag length past one unit and saturates at six: length 1 gives
        // 0, 3.5 gives 0.5, and 6 or more gives 1.
        aimingRate = Mathf.Max(0, raw.magnitude - 1) / 5;
        aimingRate = Mathf.Clamp(aimingRate, 0, 1);

        if ((angle >= -180 && angle <= -120) || (angle >= 120 && angle <= 180))
        {
            armTFM.eulerAngles = new Vector3(0, 0, angle - 180);
            aimingRate = Mathf.Max(0, raw.magnitude - 1) / 5;
            aimingRate = Mathf.Clamp(aimingRate, 0, 1);
        }

        base.Aiming();
    }

    public override void AddPhysArrow()
    {
        // isSleeping is a cooldown of sleepingTime seconds (0.5 by default); it starts even when
        // no arrows are left.
        if (isSleeping)
        {
            return;
        }

        isSleeping = true;
        DOVirtual.DelayedCall(sleepingTime, () =>
        {
            isSleeping = false;
        });

        if (arrowNum > 0)
        {
            var pa = Instantiate(arrowPrefab, Vector3.zero, Quaternion.identity);
            pa.layer = LayerMask.NameToLayer("HeroArrow"); ;

            var paTFM = pa.transform;
            paTFM.position = arrowTFM.position;
            paTFM.rotation = arrowTFM.rotation;
            paTFM.localScale = Vector3.one * RagdollTFM.localScale.y;

            // Launch velocity is the draw strength times maxPower along the arrow's z rotation:
            // aimingRate 0.5 with maxPower 1000 at 0 degrees gives (500, 0).
            float horizontalSpeed = aimingRate * maxPower;
            float angle = ToRadius(arrowTFM.eulerAngles.z);
            Vector2 weight = new Vector2(Mathf.Cos(angle) * horizontalSpeed,Mathf.Sin(angle) * horizontalSpeed);

            Arrow arrow = pa.GetComponent<Arrow>();
            arrow.Shoot(weight);
            arrow.Data = arrowRow;
            arrowNum--;
            UIBattle.Instance.SetArrows(arrowNum);
            // On the last arrow, BattleManager is told after a 4-second delay; the null check
            // covers the manager being gone by then.
            if(arrowNum == 0)
            {
                DOVirtual.DelayedCall(4.0f, () =>
                {
                    if(BattleManager.Instance != null)
                    {
                        BattleManager.Instance.OnHeroNoArrow();
                    }
                });
            }
        }
    }

    private void Update()
    {
        // Counts down the slow or freeze time that HurtByArrow adds. Near zero, both states clear
        // together and the head returns to headColor.
        if (isFrozen || isSlowing)
        {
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
            }
        }
    }
    private void RefreshTouchCircles()
    {
        // On the very first refresh, the teach flag is stored in PlayerPrefs and the tutorial
        // object on UIBattle is hidden.
        int teach = PlayerPrefs.GetInt("teach", 0);
        if (teach == 0)
        {
            PlayerPrefs.SetInt("teach", 1);
            UIBattle.Instance.teach.SetActive(false);
        }
        if (touchCircleBegin && touchCircleEnd && touchesLineRenderer)
        {
            if (aimingRate > 0.2f)
            {
                touchCircleBegin.GetComponent<SpriteRenderer>().sprite = shou_sp2;
                touchCircleEnd.GetComponent<SpriteRenderer>().sprite = shou_sp1;
            }
            else
            {
                touchCircleBegin.GetComponent<SpriteRenderer>().sprite = shou_sp2;
                touchCircleEnd.GetComponent<SpriteRenderer>().sprite = shou_sp1;
            }

            Vector2 begin = new Vector2(startPosition.x + 0.5f, startPosition.y + 0.5f);
            Vector2 end = new Vector2(endPosition.x + 0.5f, endPosition.y + 0.5f);
            touchCircleBegin.transform.position = startPosition;
            touchCircleEnd.transform.position = endPosition;
            touchesLineRenderer.SetPosition(0, begin);
            touchesLineRenderer.SetPosition(1, end);
        }
    }

    protected override void Die()
    {
        // Does not call the base Die; it sets the same two fields itself, then reports the death
        // to BattleManager and hides the aim display.
        IsDead = true;
        currentHealth = 0;
        BattleManager.Instance.OnHeroDie();
        HideTouchCircle();
        if (scarf)
        {
            scarf.enabled = false;
        }
    }

    private void HideTouchCircle()
    {
        if (touchCircleBegin && touchCircleEnd)
        {
            touchCircleBegin.SetActive(false);
            touchCircleEnd.SetActive(false);
            RefreshTouchCircles();
        }
    }
}
