// Stand-in for the Unity engine (UnityEngine camera, renderers, audio, animator, Resources, PlayerPrefs, WWW, JsonUtility, Application): nothing drawn or played, no Unity here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace UnityEngine;
public static class Screen
{
  /// <summary>
  /// Fixed at 1920 by 1080, unlike Unity, which reports the actual screen or window size.
  /// </summary>
  public static int width => 1920;
  public static int height => 1080;
}

public class Camera : Behaviour
{
  public bool orthographic = true;
  public float orthographicSize = 5;
  public static Camera main => Engine.live.OfType<Camera>().FirstOrDefault(c => Alive(c) && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
  float HalfW => orthographicSize * Screen.width / Screen.height;
  /// <summary>
  /// Always maps orthographically from the camera position. It ignores the orthographic flag and
  /// the camera rotation, both of which Unity's projection uses.
  /// </summary>
  public Vector3 ScreenToWorldPoint(Vector3 p)
  {
    Vector3 c = transform.position;
    return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2 * HalfW, c.y + (p.y / Screen.height - 0.5f) * 2 * orthographicSize, c.z + p.z);
  }
  public Vector3 WorldToScreenPoint(Vector3 w)
  {
    Vector3 c = transform.position;
    return new Vector3(((w.x - c.x) / (2 * HalfW) + 0.5f) * Screen.width, ((w.y - c.y) / (2 * orthographicSize) + 0.5f) * Screen.height, w.z - c.z);
  }
  public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0.3f)), transform.forward);
}

public class Renderer : Component { public bool enabled = true; }
public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
public class LineRenderer : Renderer
{
  [SerializeField] Vector3[] m_Positions = new Vector3[2];
  public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
  public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
  public Vector3 GetPosition(int index) => m_Positions[index];
}

public class Texture : Object { public int width = 64, height = 64; }
public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
public class Sprite : Object
{
  public Texture2D texture { get; private set; }
  public Rect rect { get; private set; }
  public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
}
public class TextAsset : Object
{
  public string text { get; internal set; }
  public byte[] bytes { get; internal set; }
}

public class AudioClip : Object { }
public class AudioSource : Behaviour
{
  public AudioClip clip;
  public bool loop, mute;
  public float volume = 1;
  public bool isPlaying { get; private set; }
  /// <summary>
  /// Plays nothing, and isPlaying stays true until Stop, whereas in Unity it turns false when a
  /// non-looping clip ends.
  /// </summary>
  public void Play() => isPlaying = clip != null;
  public void Stop() => isPlaying = false;
  public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
}

public class AnimationClip : Object
{
  public void SampleAnimation(GameObject go, float time) { }
}

public class Animator : Behaviour
{
  [NonSerialized] public List<string> triggers = new List<string>();
  internal HashSet<string> set = new HashSet<string>();
  public float speed = 1;
  public void SetTrigger(string name) { triggers.Add(name); set.Add(name); }
  public void ResetTrigger(string name) => set.Remove(name);
  public void Stop() { }
}

public static class Resources
{
  static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
  static readonly Dictionary<(string, Type), Object> blanks = new Dictionary<(string, Type), Object>();
  public static void AddPrefab(string path, Func<GameObject> build)
  {
    Engine.assetMode++;
    try { prefabs[path] = build(); } finally { Engine.assetMode--; }
  }
  public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
  public static Object Load(string path) => Load(path, typeof(Object));
  /// <summary>
  /// Sprites, textures and clips that do not exist come back as cached blank assets named after the
  /// last path segment, where Unity returns null.
  /// </summary>
  public static Object Load(string path, Type t)
  {
    if (t.IsAssignableFrom(typeof(GameObject)) && prefabs.TryGetValue(path, out GameObject g)) return g;
    string n = path.Substring(path.LastIndexOf('/') + 1);
    if (t.IsAssignableFrom(typeof(TextAsset)))
    {
      string dir = Path.Combine(Engine.ResourcesFolder, Path.GetDirectoryName(path) ?? "");
      string f = Directory.Exists(dir) ? Directory.GetFiles(dir, n + ".*").OrderBy(x => x).FirstOrDefault() : null;
      if (f != null) { byte[] b = File.ReadAllBytes(f); return new TextAsset { name = n, bytes = b, text = Encoding.UTF8.GetString(b).TrimStart('\uFEFF') }; }
    }
    if (t == typeof(Object)) t = typeof(Texture2D);
    if (t != typeof(Sprite) && t != typeof(Texture2D) && t != typeof(Texture) && t != typeof(AudioClip)) return null;
    if (t == typeof(Texture)) t = typeof(Texture2D);
    if (blanks.TryGetValue((path, t), out Object o)) return o;
    if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(64, 64) { name = n }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    else o = t == typeof(AudioClip) ? new AudioClip() : (Object)new Texture2D(64, 64);
    o.name = n;
    return blanks[(path, t)] = o;
  }
}

public static class PlayerPrefs
{
  public static string FilePath = "PlayerPrefs.json";
  class Store { public Dictionary<string, int> ints = new Dictionary<string, int>(); public Dictionary<string, float> floats = new Dictionary<string, float>(); public Dictionary<string, string> strings = new Dictionary<string, string>(); }
  static Store s;
  static string loaded;
  static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
  static Store S
  {
    get
    {
      if (s == null || loaded != FilePath)
      {
        loaded = FilePath;
        try { s = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), opts) : null; } catch (Exception) { s = null; }
        s = s ?? new Store();
      }
      return s;
    }
  }
  /// <summary>
  /// Each set writes the whole file at once, while Unity writes preferences on Save or at quit.
  /// </summary>
  static void Put<T>(Dictionary<string, T> d, string key, T v) { DeleteKey(key, false); d[key] = v; Save(); }
  public static void SetInt(string key, int value) => Put(S.ints, key, value);
  public static void SetFloat(string key, float value) => Put(S.floats, key, value);
  public static void SetString(string key, string value) => Put(S.strings, key, value);
  public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out int v) ? v : defaultValue;
  public static float GetFloat(string key, float defaultValue = 0) => S.floats.TryGetValue(key, out float v) ? v : defaultValue;
  public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out string v) ? v : defaultValue;
  public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
  public static void DeleteKey(string key) => DeleteKey(key, true);
  static void DeleteKey(string key, bool save) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); if (save) Save(); }
  public static void DeleteAll() { s = new Store(); loaded = FilePath; Save(); }
  public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(S, opts));
}

public class WWWForm
{
  internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
  public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
  public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
}

public class WWW : IDisposable
{
  static readonly HttpClient http = new HttpClient();
  readonly Task<byte[]> task;
  byte[] data;
  string err;
  bool done;
  public string url { get; }
  public WWW(string url) : this(url, null) { }
  public WWW(string url, WWWForm form)
  {
    this.url = url;
    try
    {
      var u = new Uri(url);
      if (u.IsFile) task = Task.Run(() => File.ReadAllBytes(u.LocalPath));
      else task = Task.Run(async () =>
      {
        using (var r = form == null ? await http.GetAsync(u) : await http.PostAsync(u, new FormUrlEncodedContent(form.fields)))
        {
          if (!r.IsSuccessStatusCode) throw new Exception((int)r.StatusCode + " " + r.ReasonPhrase);
          return await r.Content.ReadAsByteArrayAsync();
        }
      });
    }
    catch (Exception e) { err = e.Message; done = true; data = new byte[0]; }
  }
  /// <summary>
  /// The first property read blocks for up to 10 seconds, and isDone is then always true. Unity's
  /// isDone is false while loading, and nothing blocks.
  /// </summary>
  void Wait()
  {
    if (done) return;
    done = true; data = new byte[0];
    try { if (task.Wait(10000)) data = task.Result; else err = "timeout"; }
    catch (AggregateException e) { err = e.InnerException?.Message ?? e.Message; }
  }
  public bool isDone { get { Wait(); return true; } }
  public string error { get { Wait(); return err; } }
  public byte[] bytes { get { Wait(); return data; } }
  public string text { get { Wait(); return Encoding.UTF8.GetString(data); } }
  /// <summary>
  /// Gives a blank 64 by 64 texture, without decoding the downloaded bytes as Unity does.
  /// </summary>
  public Texture2D texture { get { Wait(); return new Texture2D(64, 64) { name = Path.GetFileNameWithoutExtension(url) }; } }
  public void Dispose() { }
}

public static class JsonUtility
{
  static readonly JsonSerializerOptions opts = new JsonSerializerOptions
  {
    IncludeFields = true,
    TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Fields } }
  };
  static void Fields(JsonTypeInfo ti)
  {
    if (ti.Kind != JsonTypeInfoKind.Object) return;
    ti.Properties.Clear();
    for (Type t = ti.Type; t != null && t != typeof(object); t = t.BaseType)
      foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        if (Engine.Serialized(f) && !ti.Properties.Any(p => p.Name == f.Name))
        {
          var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
          p.Get = o => f.GetValue(o); p.Set = (o, v) => f.SetValue(o, v);
          ti.Properties.Add(p);
        }
  }
  public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, opts);
  public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), opts);
}

public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

public static class Application
{
  public static void Quit()
  {
    // Sets the flag and sends OnApplicationQuit but does not end the process, unlike Unity's Quit
    // in a built player.
    if (Engine.Quitting) return;
    Engine.Quitting = true;
    foreach (var mb in Engine.live.OfType<MonoBehaviour>().ToArray()) if (mb.on) Engine.Call(mb, "OnApplicationQuit");
  }
  public static string streamingAssetsPath => Path.GetFullPath(Path.Combine(Engine.ResourcesFolder, "..", "StreamingAssets"));
  /// <summary>
  /// Gives the current working directory, not Unity's per-user application data folder.
  /// </summary>
  public static string persistentDataPath => Directory.GetCurrentDirectory();
  public static bool isPlaying => true;
  public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
}

public static class SystemInfo
{
  public static string deviceName => Environment.MachineName;
  public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
}
