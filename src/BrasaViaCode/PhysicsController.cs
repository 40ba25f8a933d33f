using UnityEngine;

public class PhysicsController : MonoBehaviour
{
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
        }
    }
}
