// Stand-in for DOTween (DG.Tweening: DelayedCall, DOAnchorPos, DOAnchorPosY, OnComplete, KillAll): tweens run by the engine stand-in's frames, no DOTween here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;
public delegate void TweenCallback();

public class Tween
{
  internal float elapsed, duration;
  internal bool unscaled, killed, hasTarget;
  internal UnityEngine.Object target;
  internal Action<float> apply;
  internal TweenCallback onComplete;
  public void Kill(bool complete = false)
  {
    if (killed) return;
    killed = true;
    if (complete) { apply?.Invoke(1); onComplete?.Invoke(); }
  }
}

public class Tweener : Tween { }

public static class TweenSettingsExtensions
{
  public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
}

public static class DOTween
{
  internal static List<Tween> tweens = new List<Tween>();
  internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }
  public static int KillAll(bool complete = false)
  {
    var l = tweens.ToArray(); tweens.Clear();
    foreach (var t in l) t.Kill(complete);
    return l.Length;
  }
  internal static void Tick()
  {
    foreach (var t in tweens.ToArray())
    {
      if (t.killed) continue;
      if (t.hasTarget && !t.target) { t.killed = true; continue; }
      t.elapsed += t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
      float k = t.duration <= 0 ? 1 : Math.Min(1, t.elapsed / t.duration);
      t.apply?.Invoke(k);
      if (k >= 1) { t.killed = true; t.onComplete?.Invoke(); }
    }
    tweens.RemoveAll(t => t.killed);
  }
}

public static class DOVirtual
{
  public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = false) =>
    DOTween.Add(new Tween { duration = delay, unscaled = ignoreTimeScale, onComplete = callback });
}

public static class ShortcutExtensions
{
  static Tweener To(RectTransform target, Vector2 to, float duration)
  {
    Vector2 from = target.anchoredPosition;
    return DOTween.Add(new Tweener { target = target, hasTarget = true, duration = duration, apply = k => target.anchoredPosition = from + (to - from) * k });
  }
  /// <summary>
  /// Snapping is ignored and the movement is linear here. DOTween rounds to whole values when
  /// snapping is true and eases with OutQuad by default.
  /// </summary>
  public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) => To(target, endValue, duration);
  public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
    To(target, new Vector2(target.anchoredPosition.x, endValue), duration);
}
