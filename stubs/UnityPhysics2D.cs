// Stand-in for the Unity engine (UnityEngine 2D physics: Rigidbody2D, colliders, layers, collision messages): plain C#, no Unity here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;
public enum RigidbodyType2D { Dynamic, Kinematic, Static }
public enum ForceMode2D { Force, Impulse }

public struct LayerMask
{
  static readonly Dictionary<int, string> names = new Dictionary<int, string> { { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" } };
  public static void Define(int layer, string name) => names[layer] = name;
  public static int NameToLayer(string layerName) { foreach (var kv in names) if (kv.Value == layerName) return kv.Key; return -1; }
  public static string LayerToName(int layer) => names.TryGetValue(layer, out string n) ? n : "";
}

public class Collision2D
{
  public Collider2D collider, otherCollider;
  public Rigidbody2D rigidbody, otherRigidbody;
  public Vector2 relativeVelocity;
  public GameObject gameObject => collider.gameObject;
  public Transform transform => collider.transform;
}

public static class Physics2D
{
  public static Vector2 gravity = new Vector2(0, -9.81f);
  static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
  internal static readonly HashSet<(int, int)> contacts = new HashSet<(int, int)>();
  static (int, int) K(int a, int b) => a < b ? (a, b) : (b, a);
  public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { if (ignore) ignored.Add(K(layer1, layer2)); else ignored.Remove(K(layer1, layer2)); }

  static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }
  static bool Dyn(Rigidbody2D b) => b != null && b.simulated && b.bodyType == RigidbodyType2D.Dynamic;

  /// <summary>
  /// A plain Euler step with axis-aligned shapes. Rotation is ignored in overlap tests, and two
  /// dynamic bodies pass through each other. Only Enter messages are sent, never the Stay or Exit
  /// messages Unity sends.
  /// </summary>
  internal static void Simulate(float dt)
  {
    var bodies = Engine.live.OfType<Rigidbody2D>().Where(b => Object.Alive(b) && b.simulated && b.bodyType != RigidbodyType2D.Static && b.gameObject.activeInHierarchy)
      .OrderBy(b => Depth(b.transform)).ToList();
    var moves = new List<(Rigidbody2D b, Vector3 p)>();
    foreach (var b in bodies)
    {
      if (b.bodyType == RigidbodyType2D.Dynamic) b.velocity += gravity * b.gravityScale * dt;
      moves.Add((b, b.transform.position + (Vector3)(b.velocity * dt)));
    }
    foreach (var (b, p) in moves)
    {
      if (b.velocity != Vector2.zero) b.transform.position = p;
      if (b.angularVelocity != 0) b.transform.rotation = Quaternion.AngleAxis(b.angularVelocity * dt, Vector3.forward) * b.transform.rotation;
    }
    var cols = Engine.live.OfType<Collider2D>().Where(c => Object.Alive(c) && c.enabled && c.gameObject.activeInHierarchy).Select(c => (c, rb: c.attachedRigidbody))
      .Where(x => x.rb == null || x.rb.simulated).Select(x => (x.c, x.rb, s: x.c.Shape())).ToList();
    var events = new List<Action>();
    var seen = new HashSet<(int, int)>();
    for (int i = 0; i < cols.Count; i++)
      for (int j = i + 1; j < cols.Count; j++)
      {
        var (a, ra, sa) = cols[i]; var (b, rb, sb) = cols[j];
        if (!Dyn(ra) && !Dyn(rb)) continue;
        if (ra != null && ra == rb) continue;
        if (ignored.Contains(K(a.gameObject.layer, b.gameObject.layer))) continue;
        var key = K(a.id, b.id);
        bool was = contacts.Contains(key);
        if (!Overlap(sa, sb, was ? 0.01f : 0)) continue;
        seen.Add(key);
        bool trig = a.isTrigger || b.isTrigger;
        if (!was)
        {
          if (trig)
            events.Add(() => { Send(a, ra, "OnTriggerEnter2D", b); Send(b, rb, "OnTriggerEnter2D", a); });
          else
          {
            Vector2 va = ra != null ? ra.velocity : Vector2.zero, vb = rb != null ? rb.velocity : Vector2.zero;
            var ca = new Collision2D { collider = b, otherCollider = a, rigidbody = rb, otherRigidbody = ra, relativeVelocity = vb - va };
            var cb = new Collision2D { collider = a, otherCollider = b, rigidbody = ra, otherRigidbody = rb, relativeVelocity = va - vb };
            events.Add(() => { Send(a, ra, "OnCollisionEnter2D", ca); Send(b, rb, "OnCollisionEnter2D", cb); });
          }
        }
        if (!trig && Dyn(ra) != Dyn(rb))
        {
          if (Dyn(ra)) Push(ra, sa, sb); else Push(rb, sb, sa);
        }
      }
    contacts.Clear(); contacts.UnionWith(seen);
    foreach (var e in events) e();
  }

  static void Send(Collider2D c, Rigidbody2D rb, string msg, object arg)
  {
    if (!Object.Alive(c)) return;
    c.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
    if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
  }

  internal struct Shape { public Vector2 c, h; public float r; public bool circle; }

  static bool Overlap(Shape a, Shape b, float m)
  {
    if (a.circle && b.circle) return (a.c - b.c).magnitude < a.r + b.r + m;
    if (!a.circle && !b.circle) return Math.Abs(a.c.x - b.c.x) < a.h.x + b.h.x + m && Math.Abs(a.c.y - b.c.y) < a.h.y + b.h.y + m;
    Shape ci = a.circle ? a : b, bx = a.circle ? b : a;
    var q = new Vector2(Mathf.Clamp(ci.c.x, bx.c.x - bx.h.x, bx.c.x + bx.h.x), Mathf.Clamp(ci.c.y, bx.c.y - bx.h.y, bx.c.y + bx.h.y));
    return (ci.c - q).magnitude < ci.r + m;
  }

  /// <summary>
  /// Moves only the dynamic body out along the axis of least box overlap, treating a circle as its
  /// bounding square, and zeroes the velocity component pointing into the contact. Unity's contact
  /// solver instead accounts for each shape and for mass.
  /// </summary>
  static void Push(Rigidbody2D body, Shape a, Shape b)
  {
    float dx = a.c.x - b.c.x, dy = a.c.y - b.c.y;
    float ox = a.h.x + b.h.x - Math.Abs(dx), oy = a.h.y + b.h.y - Math.Abs(dy);
    if (ox <= 0 || oy <= 0) return;
    Transform t = body.transform;
    if (ox < oy)
    {
      float s = dx >= 0 ? 1 : -1;
      t.position += new Vector3(s * ox, 0, 0);
      if (body.velocity.x * s < 0) body.velocity = new Vector2(0, body.velocity.y);
    }
    else
    {
      float s = dy >= 0 ? 1 : -1;
      t.position += new Vector3(0, s * oy, 0);
      if (body.velocity.y * s < 0) body.velocity = new Vector2(body.velocity.x, 0);
    }
  }
}

public class Rigidbody2D : Component
{
  public Vector2 velocity;
  public float angularVelocity, mass = 1, gravityScale = 1;
  public bool simulated = true;
  public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
  public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
  public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
  public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
  {
    if (bodyType == RigidbodyType2D.Dynamic) velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
  }
  public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
  {
    // Divides by mass, where Unity uses the body's rotational inertia.
    if (bodyType == RigidbodyType2D.Dynamic) angularVelocity += torque / mass * Mathf.Rad2Deg * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
  }
}

public class Collider2D : Behaviour
{
  public bool isTrigger;
  public Vector2 offset;
  public Rigidbody2D attachedRigidbody
  {
    get
    {
      for (Transform t = transform; t != null; t = t.parent) { var b = t.gameObject.GetComponent<Rigidbody2D>(); if (Alive(b)) return b; }
      return null;
    }
  }
  internal virtual Physics2D.Shape Shape()
  {
    Vector3 s = transform.lossyScale;
    return new Physics2D.Shape { c = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y) };
  }
}

public class BoxCollider2D : Collider2D
{
  public Vector2 size = Vector2.one;
  internal override Physics2D.Shape Shape()
  {
    var r = base.Shape(); Vector3 s = transform.lossyScale;
    r.h = new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2);
    return r;
  }
}

public class CircleCollider2D : Collider2D
{
  public float radius = 0.5f;
  internal override Physics2D.Shape Shape()
  {
    var r = base.Shape(); Vector3 s = transform.lossyScale;
    r.r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); r.h = new Vector2(r.r, r.r); r.circle = true;
    return r;
  }
}
