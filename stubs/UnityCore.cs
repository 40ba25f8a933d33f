// Stand-in for the Unity engine (UnityEngine core: Object, GameObject, Transform, MonoBehaviour messages, coroutines, Time, Input, frame loop): plain C#, no Unity here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;
public class Object
{
  static int ids;
  internal int id = ++ids;
  internal bool dead;
  string _name = "";
  public virtual string name { get => _name; set => _name = value; }
  public int GetInstanceID() => id;
  internal static bool Alive(Object o) => (object)o != null && !o.dead;
  public static bool operator ==(Object a, Object b)
  {
    if ((object)a == null) return !Alive(b);
    if ((object)b == null) return !Alive(a);
    return ReferenceEquals(a, b);
  }
  public static bool operator !=(Object a, Object b) => !(a == b);
  public static implicit operator bool(Object o) => Alive(o);
  public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
  public override int GetHashCode() => id;
  public override string ToString() => name + " (" + GetType().FullName + ")";

  public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
  public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
  public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays);
  public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, position, rotation);
  public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, position, rotation);
  public static Object Instantiate(Object original) => Engine.Clone(original, null);
  public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent);
  public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, false, position, rotation);
  public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, parent, false, position, rotation);
  public static void Destroy(Object obj, float t = 0) { if (Alive(obj)) Engine.destroyQ.Add((obj, Time.time + t)); }
  public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
  public static void DontDestroyOnLoad(Object target)
  {
    GameObject g = target as GameObject ?? (target as Component)?.gameObject;
    // Marks the root of the object's hierarchy as kept, so passing a child keeps its whole tree;
    // Unity accepts only root objects here and warns otherwise.
    if (g) g.transform.root.gameObject.keep = true;
  }
  public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
  public static T[] FindObjectsOfType<T>() where T : Object => Engine.live.Where(c => Alive(c) && c is T && c.gameObject.activeInHierarchy).Cast<T>().ToArray();
  public static Object FindObjectOfType(Type t) => Engine.live.FirstOrDefault(c => Alive(c) && t.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
}

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public class GameObject : Object
{
  internal List<Component> comps = new List<Component>();
  internal bool asset, keep;
  internal bool active = true;
  public int layer;
  public string tag = "Untagged";
  public Transform transform { get; internal set; }
  public GameObject() : this("New Game Object") { }
  public GameObject(string name, params Type[] components)
  {
    this.name = name;
    asset = Engine.assetMode > 0;
    if (!asset) Engine.objects.Add(this);
    Attach(transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
    foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
  }
  internal void Attach(Component c) { c.go = this; comps.Add(c); Engine.Added(c); }
  public GameObject gameObject => this;
  public bool activeSelf => active;
  public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
  public void SetActive(bool value)
  {
    if (active == value) return;
    active = value;
    Engine.Refresh(this);
  }
  /// <summary>
  /// Any string is simply compared here, while Unity reports an error when the tag is not defined
  /// in its tag list.
  /// </summary>
  public bool CompareTag(string t) => tag == t;
  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
  public Component AddComponent(Type t)
  {
    foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
      foreach (Type q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (q != null && GetComponent(q) == null) AddComponent(q);
    if (t == typeof(RectTransform) && !(transform is RectTransform))
    {
      Transform o = transform; var n = new RectTransform();
      n.lp = o.lp; n.lr = o.lr; n.ls = o.ls; n.p = o.p; n.kids = o.kids;
      foreach (Transform k in n.kids) k.p = n;
      if (o.p != null) o.p.kids[o.p.kids.IndexOf(o)] = n;
      comps.Remove(o); o.dead = true; transform = n; n.go = this; comps.Insert(0, n); Engine.Added(n);
      return n;
    }
    // DisallowMultipleComponent is not checked, so a second copy is added, while Unity refuses it
    // with an error.
    var c = (Component)Activator.CreateInstance(t, true);
    Attach(c);
    return c;
  }
  public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
  public Component GetComponent(Type t) => comps.FirstOrDefault(t.IsInstanceOfType);
  public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
  public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
  public T[] GetComponentsInChildren<T>(bool includeInactive = false)
  {
    var r = new List<T>();
    Walk(this, g => { if (includeInactive || g.activeInHierarchy) r.AddRange(g.comps.OfType<T>()); });
    return r.ToArray();
  }
  internal static void Walk(GameObject g, Action<GameObject> f)
  {
    f(g);
    foreach (Transform k in g.transform.kids.ToArray()) Walk(k.gameObject, f);
  }
  public T GetComponentInParent<T>(bool includeInactive = false)
  {
    for (Transform t = transform; t != null; t = t.parent)
      if (includeInactive || t.gameObject.activeInHierarchy) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
    return default;
  }
  public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
  public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
  public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
  public void SendMessage(string methodName, object value, SendMessageOptions options)
  {
    bool got = false;
    if (activeInHierarchy)
      foreach (var mb in comps.OfType<MonoBehaviour>().ToArray())
        got |= Engine.Call(mb, methodName, value, true);
    if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
  }
  public static GameObject Find(string name)
  {
    string[] parts = name.Trim('/').Split('/');
    foreach (GameObject g in Engine.objects)
    {
      if (!Alive(g) || !g.activeInHierarchy) continue;
      Transform t = g.transform; int i = parts.Length - 1;
      while (i >= 0 && t != null && t.name == parts[i]) { t = t.parent; i--; }
      if (i < 0 && (!name.StartsWith("/") || t == null)) return g;
    }
    return null;
  }
}

public class Component : Object
{
  internal GameObject go;
  public GameObject gameObject => go;
  public Transform transform => go.transform;
  public override string name { get => go.name; set => go.name = value; }
  public string tag { get => go.tag; set => go.tag = value; }
  public bool CompareTag(string t) => go.tag == t;
  public T GetComponent<T>() => go.GetComponent<T>();
  public Component GetComponent(Type t) => go.GetComponent(t);
  public T[] GetComponents<T>() => go.GetComponents<T>();
  public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
  public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
  public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
  public void SendMessage(string methodName) => go.SendMessage(methodName);
  public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
  public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
}

public class Behaviour : Component
{
  [SerializeField] internal bool m_Enabled = true;
  public bool enabled
  {
    get => m_Enabled;
    set
    {
      if (m_Enabled == value) return;
      m_Enabled = value;
      if (this is MonoBehaviour mb && !go.asset && Engine.building == 0)
      {
        if (value) Engine.Activate(mb);
        else if (mb.on) { mb.on = false; Engine.Call(mb, "OnDisable"); }
      }
    }
  }
  public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
  internal bool awoken, on, started;
  public static void print(object message) => Debug.Log(message);
  public Coroutine StartCoroutine(IEnumerator routine)
  {
    if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
    var c = new Coroutine { owner = this };
    c.stack.Add(routine);
    Engine.cos.Add(c);
    Engine.Advance(c);
    return c;
  }
  public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
  public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.cos) if (c.owner == this && c.stack.Count > 0 && c.stack[0] == routine) c.done = true; }
  public void StopAllCoroutines() { foreach (var c in Engine.cos) if (c.owner == this) c.done = true; }
  public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
  public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.o == this);
  public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.o == this && i.m == methodName);
}

public class Transform : Component, IEnumerable
{
  internal Vector3 lp, ls = Vector3.one;
  internal Quaternion lr = Quaternion.identity;
  internal Transform p;
  internal List<Transform> kids = new List<Transform>();
  public Transform parent { get => p; set => SetParent(value); }
  public Transform root { get { Transform t = this; while (t.p != null) t = t.p; return t; } }
  public int childCount => kids.Count;
  /// <summary>
  /// An index out of range throws ArgumentOutOfRangeException here, while Unity throws
  /// UnityException.
  /// </summary>
  public Transform GetChild(int index) => kids[index];
  public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
  public void SetParent(Transform parent) => SetParent(parent, true);
  public void SetParent(Transform parent, bool worldPositionStays)
  {
    Vector3 wp = position, sc = lossyScale; Quaternion wr = rotation;
    p?.kids.Remove(this);
    p = parent;
    p?.kids.Add(this);
    if (worldPositionStays)
    {
      position = wp; rotation = wr;
      Vector3 ps = p == null ? Vector3.one : p.lossyScale;
      ls = new Vector3(D(sc.x, ps.x), D(sc.y, ps.y), D(sc.z, ps.z));
    }
    Engine.Refresh(go);
  }
  static float D(float a, float b) => b == 0 ? 0 : a / b;
  public Vector3 localPosition { get => lp; set => lp = value; }
  public Quaternion localRotation { get => lr; set => lr = value; }
  public Vector3 localScale { get => ls; set => ls = value; }
  public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
  public Vector3 position { get => p == null ? lp : p.TransformPoint(lp); set => lp = p == null ? value : p.InverseTransformPoint(value); }
  public Quaternion rotation { get => p == null ? lr : p.rotation * lr; set => lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
  public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
  public Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
  public Vector3 right => rotation * Vector3.right;
  public Vector3 up => rotation * Vector3.up;
  public Vector3 forward => rotation * Vector3.forward;
  public Vector3 TransformPoint(Vector3 v) { v = lp + lr * Vector3.Scale(ls, v); return p == null ? v : p.TransformPoint(v); }
  public Vector3 InverseTransformPoint(Vector3 v)
  {
    if (p != null) v = p.InverseTransformPoint(v);
    v = Quaternion.Inverse(lr) * (v - lp);
    return new Vector3(D(v.x, ls.x), D(v.y, ls.y), D(v.z, ls.z));
  }
  public Transform Find(string n) => Find(n.Split('/'), 0);
  Transform Find(string[] parts, int i)
  {
    if (i == parts.Length) return this;
    foreach (Transform k in kids) if (k.name == parts[i]) { Transform r = k.Find(parts, i + 1); if (r != null) return r; }
    return null;
  }
}

public class RectTransform : Transform
{
  public Vector2 sizeDelta = new Vector2(100, 100);
  /// <summary>
  /// Maps straight to the x and y of localPosition with no anchors or pivot, while Unity measures
  /// it from the anchor reference point to the pivot.
  /// </summary>
  public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
}

public class YieldInstruction { }
public class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
public class Coroutine : YieldInstruction
{
  internal MonoBehaviour owner;
  internal List<IEnumerator> stack = new List<IEnumerator>();
  internal object wait;
  internal float wake;
  internal int frame;
  internal bool done;
}

[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
  public Type m_Type0, m_Type1, m_Type2;
  public RequireComponent(Type a, Type b = null, Type c = null) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
}

public static class Debug
{
  static string S(object m) => m == null ? "Null" : m.ToString();
  public static void Log(object message) => Engine.Log(S(message));
  public static void LogWarning(object message) => Engine.Log("Warning: " + S(message));
  public static void LogError(object message) => Engine.Log("Error: " + S(message));
  public static void LogException(Exception e) => Engine.Log("Exception: " + e);
}

public static class Time
{
  internal static float dt, udt, t, ut;
  internal static bool inFixed;
  public static float deltaTime => inFixed ? fixedDeltaTime : dt;
  public static float unscaledDeltaTime => udt;
  /// <summary>
  /// Always the scaled frame time here, while Unity returns Time.fixedTime when this is read inside
  /// FixedUpdate.
  /// </summary>
  public static float time => t;
  public static float unscaledTime => ut;
  public static float timeScale { get; set; } = 1;
  public static float fixedDeltaTime { get; set; } = 0.02f;
  public static int frameCount { get; internal set; }
}

public enum KeyCode
{
  None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
  Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
  A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
  UpArrow = 273, DownArrow, RightArrow, LeftArrow,
  RightShift = 303, LeftShift, RightControl, LeftControl
}

public static class Input
{
  static HashSet<KeyCode> queued = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
  static bool mHeld, mPrev, mNext;
  static Vector3 mNextPos;
  public static Vector3 mousePosition { get; private set; }
  public static void SetMouse(Vector3 screenPosition, bool held) { mNextPos = screenPosition; mNext = held; }
  /// <summary>
  /// A pressed key is held for exactly the next frame and released in the frame after that, instead
  /// of following a physical keyboard as in Unity.
  /// </summary>
  public static void PressKey(KeyCode key) => queued.Add(key);
  internal static void Frame()
  {
    prev = held; held = queued; queued = new HashSet<KeyCode>();
    mPrev = mHeld; mHeld = mNext; mousePosition = mNextPos;
  }
  internal static void Clear() { queued.Clear(); held.Clear(); prev.Clear(); mHeld = mPrev = mNext = false; mousePosition = mNextPos = Vector3.zero; }
  public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !prev.Contains(key);
  public static bool GetKey(KeyCode key) => held.Contains(key);
  public static bool GetKeyUp(KeyCode key) => prev.Contains(key) && !held.Contains(key);
  /// <summary>
  /// Only button 0 is modelled here; buttons 1 and 2 always read false, unlike Unity.
  /// </summary>
  public static bool GetMouseButtonDown(int button) => button == 0 && mHeld && !mPrev;
  public static bool GetMouseButton(int button) => button == 0 && mHeld;
  public static bool GetMouseButtonUp(int button) => button == 0 && mPrev && !mHeld;
}

public static class Engine
{
  public static Action<string> Log = s => Console.Error.WriteLine(s);
  public static string ResourcesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
  public static bool Quitting;
  internal static int assetMode, building;
  internal static List<GameObject> objects = new List<GameObject>();
  internal static List<Component> live = new List<Component>();
  internal static List<MonoBehaviour> pending = new List<MonoBehaviour>();
  internal static List<Coroutine> cos = new List<Coroutine>();
  internal static List<(MonoBehaviour o, string m, float at)> invokes = new List<(MonoBehaviour, string, float)>();
  internal static List<(Object o, float at)> destroyQ = new List<(Object, float)>();
  internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
  internal static string sceneNext, sceneName = "";
  internal static bool sceneAdd;
  static double acc;

  public static void AddScene(string name, Action build) => scenes[name] = build;

  public static void Reset()
  {
    foreach (GameObject g in objects) { g.dead = true; foreach (Component c in g.comps) c.dead = true; }
    objects.Clear(); live.Clear(); pending.Clear(); cos.Clear(); invokes.Clear(); destroyQ.Clear();
    DG.Tweening.DOTween.KillAll();
    Physics2D.contacts.Clear();
    Input.Clear();
    Time.dt = Time.udt = Time.t = Time.ut = 0; Time.frameCount = 0; Time.timeScale = 1; acc = 0;
    Quitting = false; sceneNext = null; sceneName = ""; building = 0;
  }

  public static void Run(float seconds)
  {
    float end = Time.ut + seconds - 1e-4f;
    while (Time.ut < end && !Quitting) Step();
  }

  public static void Step()
  {
    if (sceneNext != null) LoadScene();
    Input.Frame();
    Time.frameCount++;
    // Every frame lasts exactly 1/60 s of unscaled time here, where Unity measures real elapsed
    // time.
    Time.udt = 1f / 60; Time.dt = Time.udt * Time.timeScale; Time.t += Time.dt; Time.ut += Time.udt;
    for (int i = 0; i < live.Count; i++)
      if (live[i] is MonoBehaviour mb && mb.on && !mb.started && Object.Alive(mb)) { mb.started = true; Call(mb, "Start"); }
    acc += Time.dt;
    while (acc >= Time.fixedDeltaTime - 1e-6)
    {
      acc -= Time.fixedDeltaTime;
      Time.inFixed = true;
      try { Broadcast("FixedUpdate"); Physics2D.Simulate(Time.fixedDeltaTime); }
      finally { Time.inFixed = false; }
    }
    Broadcast("Update");
    for (int i = 0; i < cos.Count; i++) if (Ready(cos[i])) Advance(cos[i]);
    for (int i = 0; i < invokes.Count; i++)
    {
      var v = invokes[i];
      if (!Object.Alive(v.o)) invokes.RemoveAt(i--);
      else if (v.at <= Time.t) { invokes.RemoveAt(i--); if (!Call(v.o, v.m)) Debug.LogError("Trying to Invoke method: " + v.o.GetType().Name + "." + v.m + " couldn't be called."); }
    }
    DG.Tweening.DOTween.Tick();
    Broadcast("LateUpdate");
    for (int i = 0; i < destroyQ.Count; i++)
      if (destroyQ[i].at <= Time.t) { var o = destroyQ[i].o; destroyQ.RemoveAt(i--); DestroyNow(o); }
    objects.RemoveAll(g => g.dead); live.RemoveAll(c => c.dead); cos.RemoveAll(c => c.done);
  }

  static void Broadcast(string msg)
  {
    int n = live.Count;
    for (int i = 0; i < n; i++) if (live[i] is MonoBehaviour mb && mb.on && mb.started && Object.Alive(mb)) Call(mb, msg);
  }

  internal static void LoadScene()
  {
    string n = sceneNext; sceneNext = null;
    if (!scenes.TryGetValue(n, out Action build)) { Debug.LogError("Scene '" + n + "' couldn't be loaded."); return; }
    if (!sceneAdd)
      foreach (GameObject g in objects.ToArray()) if (!g.dead && g.transform.parent == null && !g.keep) DestroyNow(g);
    sceneName = n;
    int mark = pending.Count;
    building++;
    try { build(); } finally { building--; }
    Flush(mark);
  }

  internal static void Added(Component c)
  {
    if (c.go.asset) return;
    live.Add(c);
    if (c is MonoBehaviour mb) { if (building > 0) pending.Add(mb); else Activate(mb); }
  }

  static void Flush(int mark)
  {
    if (building > 0) return;
    var l = pending.GetRange(mark, pending.Count - mark);
    pending.RemoveRange(mark, l.Count);
    foreach (var mb in l) Activate(mb);
  }

  internal static void Activate(MonoBehaviour mb)
  {
    if (!Object.Alive(mb) || mb.go.asset || !mb.go.activeInHierarchy) return;
    if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
    if (Object.Alive(mb) && mb.m_Enabled && !mb.on && mb.go.activeInHierarchy) { mb.on = true; Call(mb, "OnEnable"); }
  }

  internal static void Refresh(GameObject root)
  {
    if (root.asset || building > 0 || root.dead) return;
    var l = new List<MonoBehaviour>();
    GameObject.Walk(root, g => l.AddRange(g.comps.OfType<MonoBehaviour>()));
    foreach (var mb in l)
    {
      if (mb.go.activeInHierarchy) { Activate(mb); continue; }
      foreach (var c in cos) if (c.owner == mb) c.done = true;
      if (mb.on) { mb.on = false; Call(mb, "OnDisable"); }
    }
  }

  internal static void DestroyNow(Object o)
  {
    if (!Object.Alive(o)) return;
    if (o is GameObject g)
    {
      var all = new List<GameObject>();
      GameObject.Walk(g, all.Add);
      foreach (var x in all) foreach (var mb in x.comps.OfType<MonoBehaviour>().ToArray()) if (mb.on) { mb.on = false; Call(mb, "OnDisable"); }
      foreach (var x in all) foreach (var mb in x.comps.OfType<MonoBehaviour>().ToArray()) if (mb.awoken && !mb.dead) Call(mb, "OnDestroy");
      g.transform.p?.kids.Remove(g.transform);
      foreach (var x in all) { x.dead = true; foreach (var c in x.comps) c.dead = true; }
    }
    else if (o is Component c)
    {
      // Destroying a Transform is silently ignored here, while Unity logs an error.
      if (c is Transform) return;
      if (c is MonoBehaviour mb)
      {
        if (mb.on) { mb.on = false; Call(mb, "OnDisable"); }
        if (mb.awoken) Call(mb, "OnDestroy");
      }
      c.dead = true; c.go.comps.Remove(c);
    }
    else o.dead = true;
  }

  static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
  static MethodInfo Method(Type t, string name)
  {
    if (methods.TryGetValue((t, name), out var m)) return m;
    for (Type b = t; m == null && b != null && b != typeof(MonoBehaviour); b = b.BaseType)
      m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
    return methods[(t, name)] = m;
  }

  internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
  {
    MethodInfo m = Method(mb.GetType(), name);
    if (m == null) return false;
    try
    {
      object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
      // Any message that returns an IEnumerator, Update and Awake included, is run as a coroutine
      // here, while Unity does this only for some messages such as Start.
      if (r is IEnumerator e) mb.StartCoroutine(e);
    }
    catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
    return true;
  }

  static bool Ready(Coroutine c)
  {
    if (c.done || c.frame == Time.frameCount) return false;
    if (!Object.Alive(c.owner) || !c.owner.go.activeInHierarchy) { c.done = true; return false; }
    switch (c.wait)
    {
      case WaitForSeconds _: return Time.t >= c.wake;
      case Coroutine o: return o.done;
      case WWW w: return w.isDone;
      default: return true;
    }
  }

  internal static void Advance(Coroutine c)
  {
    c.frame = Time.frameCount;
    while (!c.done)
    {
      IEnumerator e = c.stack[c.stack.Count - 1];
      bool more;
      try { more = e.MoveNext(); }
      catch (Exception x) { Debug.LogException(x); c.done = true; break; }
      if (!more)
      {
        c.stack.RemoveAt(c.stack.Count - 1);
        if (c.stack.Count == 0) c.done = true;
        continue;
      }
      object y = e.Current;
      if (y is IEnumerator sub) { c.stack.Add(sub); continue; }
      c.wait = y;
      if (y is WaitForSeconds w) c.wake = Time.t + w.s;
      return;
    }
    foreach (var p in cos.ToArray()) if (p.wait == c && !p.done && Object.Alive(p.owner)) { p.wait = null; Advance(p); }
  }

  internal static Object Clone(Object orig, Transform parent, bool stays = false, Vector3? pos = null, Quaternion rot = default)
  {
    GameObject src = orig as GameObject ?? (orig as Component)?.gameObject;
    if (src == null) { var o = (Object)orig.MemberwiseCloneObject(); o.id = new Object().id; o.name = orig.name + "(Clone)"; return o; }
    var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
    int mark = pending.Count;
    building++;
    GameObject root;
    try
    {
      root = CloneTree(src, map);
      root.name = src.name + "(Clone)";
      Transform t = root.transform;
      if (stays) { t.lp = src.transform.position; t.lr = src.transform.rotation; t.ls = src.transform.lossyScale; }
      if (parent != null) t.SetParent(parent, stays);
      if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
      foreach (var kv in map)
        if (kv.Key is Component c && !(c is Transform))
          for (Type ty = c.GetType(); ty != typeof(Component); ty = ty.BaseType)
            foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
              if (Serialized(f)) { object v = CopyValue(f.GetValue(c), f.FieldType, map); if (v != Skip) f.SetValue(kv.Value, v); }
    }
    finally { building--; }
    Flush(mark);
    return map[orig];
  }

  internal static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
  static readonly object Skip = new object();

  static object CopyValue(object v, Type ft, Dictionary<Object, Object> map)
  {
    // UnityEvent fields get a fresh, empty instance, so listeners set in the Inspector are lost,
    // while Unity's Instantiate copies those persistent listeners.
    if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft)) return v == null ? null : Activator.CreateInstance(v.GetType(), true);
    if (v == null) return null;
    if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
    if (v is string || ft.IsPrimitive || ft.IsEnum || ft.IsValueType) return v;
    if (v is Array a)
    {
      var n = Array.CreateInstance(ft.GetElementType(), a.Length);
      for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), ft.GetElementType(), map); if (e != Skip) n.SetValue(e, i); }
      return n;
    }
    if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
    {
      var n = (IList)Activator.CreateInstance(ft);
      foreach (object e in (IList)v) { object x = CopyValue(e, ft.GetGenericArguments()[0], map); n.Add(x == Skip ? null : x); }
      return n;
    }
    // Other reference types, such as [Serializable] classes, are skipped and keep whatever the new
    // component's constructor set, and inside a List they become null. Unity deep-copies
    // serializable classes.
    return Skip;
  }

  static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
  {
    var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
    g.active = src.active; g.layer = src.layer; g.tag = src.tag;
    Transform s = src.transform, t = g.transform;
    t.lp = s.lp; t.lr = s.lr; t.ls = s.ls;
    if (s is RectTransform rs) ((RectTransform)t).sizeDelta = rs.sizeDelta;
    map[src] = g; map[s] = t;
    foreach (Component c in src.comps.ToArray())
      if (!(c is Transform) && !c.dead) { var n = (Component)Activator.CreateInstance(c.GetType(), true); map[c] = n; g.Attach(n); }
    foreach (Transform k in s.kids.ToArray())
    {
      GameObject kg = CloneTree(k.gameObject, map);
      kg.transform.p = t; t.kids.Add(kg.transform);
    }
    return g;
  }

  static object MemberwiseCloneObject(this Object o) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
}
