// Stand-in for the Unity engine (UnityEngine.UI controls, UnityEngine.Events, UnityEngine.SceneManagement): plain C#, nothing drawn, no Unity here.
using System.Collections.Generic;

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);
  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
  public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

  public abstract class UnityEventBase { }

  public class UnityEvent : UnityEventBase
  {
    readonly List<UnityAction> calls = new List<UnityAction>();
    public void AddListener(UnityAction call) => calls.Add(call);
    public void RemoveListener(UnityAction call) => calls.Remove(call);
    public void RemoveAllListeners() => calls.Clear();
    /// <summary>
    /// Only listeners added through AddListener run here, because this stub has no persistent
    /// listeners set in the Inspector, which Unity's UnityEvent also invokes.
    /// </summary>
    public void Invoke() { foreach (var c in calls.ToArray()) c(); }
  }

  public class UnityEvent<T0> : UnityEventBase
  {
    readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
    public void AddListener(UnityAction<T0> call) => calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
    public void RemoveAllListeners() => calls.Clear();
    public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
  }
}

namespace UnityEngine.UI
{
  using UnityEngine.Events;

  public class Graphic : MonoBehaviour { public Color color = Color.white; }
  public class Image : Graphic { public Sprite sprite; }
  public class Text : Graphic { public string text = ""; public int fontSize = 14; }
  public class RawImage : Graphic { public Texture texture; }

  public class Selectable : MonoBehaviour
  {
    public enum Transition { None, ColorTint, SpriteSwap, Animation }
    public bool interactable = true;
    public Transition transition = Transition.ColorTint;
  }

  public class Button : Selectable
  {
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
  }

  public class Toggle : Selectable
  {
    public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged = new ToggleEvent();
    [SerializeField] bool m_IsOn;
    public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
  }

  public class InputField : Selectable
  {
    public class OnChangeEvent : UnityEvent<string> { }
    public class SubmitEvent : UnityEvent<string> { }
    public OnChangeEvent onValueChanged = new OnChangeEvent();
    public SubmitEvent onEndEdit = new SubmitEvent();
    [SerializeField] string m_Text = "";
    public string text { get => m_Text; set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); } }
  }

  public class ScrollRect : MonoBehaviour { public RectTransform content; }
}

namespace UnityEngine.SceneManagement
{
  public enum LoadSceneMode { Single, Additive }
  public struct Scene { public string name { get; internal set; } }

  public static class SceneManager
  {
    /// <summary>
    /// This stub only stores the scene name and whether the mode is Additive in Engine's fields and
    /// loads nothing, whereas Unity itself loads the scene.
    /// </summary>
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Engine.sceneNext = sceneName; Engine.sceneAdd = mode == LoadSceneMode.Additive; }
    public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
  }
}
