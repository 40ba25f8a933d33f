/*
 * Turns an animated character into a loose ragdoll. It stops its animators, calls the Ragdoll's
 * IgnorePhysics, and makes each child Rigidbody2D dynamic directly under the ragdoll, skipping
 * arrows.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsController : MonoBehaviour
{
    private List<Rigidbody2D> limbs = new List<Rigidbody2D>();

    public void EnablePhysic()
    {
        foreach (Animator a in GetComponentsInChildren<Animator>())
        {
            a.enabled = false;
        }
        Ragdoll ragdoll = GetComponentInChildren<Ragdoll>();
        ragdoll.IgnorePhysics();
        foreach (Rigidbody2D rb in ragdoll.GetComponentsInChildren<Rigidbody2D>())
        {
            if (rb.GetComponent<Arrow>()) continue;
            rb.transform.SetParent(ragdoll.transform, true);
            rb.bodyType = RigidbodyType2D.Dynamic;
            limbs.Add(rb);
        }
    }

    void FixedUpdate()
    {
        foreach (Rigidbody2D rb in limbs)
        {
            // Each step keeps 95% of a limb's horizontal speed and leaves its vertical fall
            // untouched, so limbs settle sideways.
            rb.velocity = new Vector2(rb.velocity.x * 0.95f, rb.velocity.y);
        }
    }
}
