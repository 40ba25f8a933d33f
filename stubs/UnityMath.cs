// Stand-in for the Unity engine (UnityEngine math: vectors, quaternions, colors, Mathf, Random, Ray, Plane): plain C#, no Unity here.
using System;

namespace UnityEngine;
public struct Vector2
{
  public float x, y;
  public Vector2(float x, float y) { this.x = x; this.y = y; }
  public static Vector2 zero => new Vector2(0, 0);
  public static Vector2 one => new Vector2(1, 1);
  public static Vector2 up => new Vector2(0, 1);
  public static Vector2 right => new Vector2(1, 0);
  public float sqrMagnitude => x * x + y * y;
  public float magnitude => (float)Math.Sqrt(x * x + y * y);
  public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
  public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
  public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
  public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
  public static Vector2 MoveTowards(Vector2 c, Vector2 t, float d)
  {
    Vector2 v = t - c; float m = v.magnitude;
    return m <= d || m == 0 ? t : c + v / m * d;
  }
  public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
  public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
  public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
  public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
  public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
  public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
  public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
  public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
  public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
  public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
  public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
  public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
  public override string ToString() => $"({x:F1}, {y:F1})";
}

public struct Vector3
{
  public float x, y, z;
  public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
  public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
  public static Vector3 zero => new Vector3(0, 0, 0);
  public static Vector3 one => new Vector3(1, 1, 1);
  public static Vector3 up => new Vector3(0, 1, 0);
  public static Vector3 right => new Vector3(1, 0, 0);
  public static Vector3 forward => new Vector3(0, 0, 1);
  public float sqrMagnitude => x * x + y * y + z * z;
  public float magnitude => (float)Math.Sqrt(sqrMagnitude);
  public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
  public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
  public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
  public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
  public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
  public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
  public static Vector3 MoveTowards(Vector3 c, Vector3 t, float d)
  {
    Vector3 v = t - c; float m = v.magnitude;
    return m <= d || m == 0 ? t : c + v / m * d;
  }
  public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
  public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
  public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
  public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
  public static Vector3 operator *(float d, Vector3 a) => a * d;
  public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
  public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
  public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
  public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
  public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
  public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public struct Quaternion
{
  public float x, y, z, w;
  public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
  public static Quaternion identity => new Quaternion(0, 0, 0, 1);
  public static Quaternion AngleAxis(float angle, Vector3 axis)
  {
    Vector3 n = axis.normalized; double h = angle * Mathf.Deg2Rad / 2; float s = (float)Math.Sin(h);
    return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
  }
  public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
  public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
  public static Quaternion Inverse(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
  public Vector3 eulerAngles
  {
    get
    {
      float m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
      float m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
      double ex, ey, ez;
      if (Math.Abs(m12) < 0.99999f) { ex = Math.Asin(-m12); ey = Math.Atan2(m02, m22); ez = Math.Atan2(m10, m11); }
      else { ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2; ey = Math.Atan2(-m20, m00); ez = 0; }
      return new Vector3(N(ex), N(ey), N(ez));
    }
    set { this = Euler(value); }
  }
  static float N(double r) { float d = (float)(r * 180 / Math.PI) % 360; if (d < 0) d += 360; return d >= 359.9999f || d == 0 ? 0 : d; }
  public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
    a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
    a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
  public static Vector3 operator *(Quaternion q, Vector3 v)
  {
    Vector3 u = new Vector3(q.x, q.y, q.z); Vector3 t = 2 * Vector3.Cross(u, v);
    return v + q.w * t + Vector3.Cross(u, t);
  }
  /// <summary>
  /// Takes the absolute dot product, so q and -q compare equal here, whereas Unity compares the
  /// signed dot product against the same threshold, so those two count as different there.
  /// </summary>
  public static bool operator ==(Quaternion a, Quaternion b) => Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.999999f;
  public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
  public override bool Equals(object o) => o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
  public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode();
  public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
}

public struct Color
{
  public float r, g, b, a;
  public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
  public static Color black => new Color(0, 0, 0);
  public static Color white => new Color(1, 1, 1);
  public static Color red => new Color(1, 0, 0);
  public static Color green => new Color(0, 1, 0);
  public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
  public static Color clear => new Color(0, 0, 0, 0);
  /// <summary>
  /// Compares each channel exactly, unlike Unity, which converts both colors to Vector4 and treats
  /// them as equal when they differ by less than a small epsilon.
  /// </summary>
  public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
  public static bool operator !=(Color x, Color y) => !(x == y);
  public override bool Equals(object o) => o is Color c && this == c;
  public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
  public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public struct Rect
{
  public float x, y, width, height;
  public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Ray
{
  public Vector3 origin, direction;
  public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
  public Vector3 GetPoint(float d) => origin + direction * d;
}

public struct Plane
{
  public Vector3 normal; public float distance;
  public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
  public bool Raycast(Ray ray, out float enter)
  {
    float vd = Vector3.Dot(ray.direction, normal), nd = -Vector3.Dot(ray.origin, normal) - distance;
    if (Mathf.Approximately(vd, 0)) { enter = 0; return false; }
    enter = nd / vd; return enter > 0;
  }
}

public static class Mathf
{
  public const float PI = (float)Math.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
  public static float Sin(float f) => (float)Math.Sin(f);
  public static float Cos(float f) => (float)Math.Cos(f);
  public static float Tan(float f) => (float)Math.Tan(f);
  public static float Atan(float f) => (float)Math.Atan(f);
  public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
  public static float Sqrt(float f) => (float)Math.Sqrt(f);
  public static float Abs(float f) => Math.Abs(f);
  public static int Abs(int f) => Math.Abs(f);
  public static float Clamp(float v, float a, float b) => v < a ? a : v > b ? b : v;
  public static int Clamp(int v, int a, int b) => v < a ? a : v > b ? b : v;
  public static float Clamp01(float v) => Clamp(v, 0f, 1f);
  public static float Max(float a, float b) => a > b ? a : b;
  public static int Max(int a, int b) => a > b ? a : b;
  public static float Min(float a, float b) => a < b ? a : b;
  public static int Min(int a, int b) => a < b ? a : b;
  public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
  public static float MoveTowards(float c, float t, float d) => Math.Abs(t - c) <= d ? t : c + Math.Sign(t - c) * d;
  public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1E-44f);
  public static float Sign(float f) => f >= 0 ? 1 : -1;
  public static int RoundToInt(float f) => (int)Math.Round(f);
  public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public static class Random
{
  static System.Random rng = new System.Random();
  public static void InitState(int seed) { rng = new System.Random(seed); }
  /// <summary>
  /// Draws from System.Random.NextDouble, which is below 1 before the cast to float. Unity
  /// documents Random.value and the float Range as inclusive of both ends.
  /// </summary>
  public static float value => (float)rng.NextDouble();
  public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
  public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
}
