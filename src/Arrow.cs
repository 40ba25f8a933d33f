/*
 * Flies an arrow under 2D physics and turns it each frame to face its velocity. On its first hit
 * on a ragdoll, or on anything on the Ground layer, it stops and removes its Rigidbody2D. On a
 * ragdoll it also sticks to the struck part and reports the hit with a power scaled from its
 * speed. Either way it destroys itself eight seconds after it is created.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public ArrowRow Data { get; set; }
    private const float lifeTime = 8f;
    private const float hitPower = 10f;

    private Rigidbody2D rb;
    private bool flying = true;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        Destroy(gameObject, lifeTime);
    }

    public void Shoot(Vector2 force)
    {
        rb.AddForce(force);
    }

    void Update()
    {
        if (flying && rb.velocity.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Hit(other);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        Hit(collision.collider);
    }

    private void Hit(Collider2D other)
    {
        if (!flying) return;
        Ragdoll ragdoll = other.GetComponentInParent<Ragdoll>();
        // Anything that is neither part of a ragdoll nor on the Ground layer is ignored, and the
        // arrow keeps flying.
        if (!ragdoll && other.gameObject.layer != LayerMask.NameToLayer("Ground")) return;
        flying = false;
        // Speed is read before the body is stopped: an arrow hitting at 3 units per second gives a
        // power of 30.
        float power = rb.velocity.magnitude * hitPower;
        GetComponent<Collider2D>().enabled = false;
        rb.velocity = Vector2.zero;
        rb.bodyType = RigidbodyType2D.Kinematic;
        Destroy(rb);
        if (ragdoll)
        {
            transform.SetParent(other.transform, true);
            ragdoll.HurtByArrow(this, other, power);
        }
    }
}
