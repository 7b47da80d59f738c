// Stand-in for the Unity engine (UnityEngine): vector, quaternion, colour, layer-mask and Mathf maths in Unity's conventions.
using System;
using System.Globalization;

namespace UnityEngine;

public enum Space { World = 0, Self = 1 }

[Serializable]
public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float p_x, float p_y, float p_z) { x = p_x; y = p_y; z = p_z; }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 down => new Vector3(0f, -1f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 back => new Vector3(0f, 0f, -1f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);
    public static Vector3 left => new Vector3(-1f, 0f, 0f);

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public Vector3 normalized
    {
        get
        {
            float m = magnitude;
            return m > 1e-5f ? this / m : zero;
        }
    }

    public static float Distance(Vector3 p_a, Vector3 p_b) => (p_a - p_b).magnitude;
    public static float Dot(Vector3 p_a, Vector3 p_b) => p_a.x * p_b.x + p_a.y * p_b.y + p_a.z * p_b.z;
    public static Vector3 Lerp(Vector3 p_a, Vector3 p_b, float p_t) => p_a + (p_b - p_a) * Mathf.Clamp01(p_t);
    internal static Vector3 Cross(Vector3 p_a, Vector3 p_b) =>
        new Vector3(p_a.y * p_b.z - p_a.z * p_b.y, p_a.z * p_b.x - p_a.x * p_b.z, p_a.x * p_b.y - p_a.y * p_b.x);
    internal static Vector3 Scale(Vector3 p_a, Vector3 p_b) => new Vector3(p_a.x * p_b.x, p_a.y * p_b.y, p_a.z * p_b.z);
    internal static Vector3 Divide(Vector3 p_a, Vector3 p_b) =>
        new Vector3(p_b.x == 0f ? 0f : p_a.x / p_b.x, p_b.y == 0f ? 0f : p_a.y / p_b.y, p_b.z == 0f ? 0f : p_a.z / p_b.z);

    public static Vector3 operator +(Vector3 p_a, Vector3 p_b) => new Vector3(p_a.x + p_b.x, p_a.y + p_b.y, p_a.z + p_b.z);
    public static Vector3 operator -(Vector3 p_a, Vector3 p_b) => new Vector3(p_a.x - p_b.x, p_a.y - p_b.y, p_a.z - p_b.z);
    public static Vector3 operator -(Vector3 p_a) => new Vector3(-p_a.x, -p_a.y, -p_a.z);
    public static Vector3 operator *(Vector3 p_a, float p_d) => new Vector3(p_a.x * p_d, p_a.y * p_d, p_a.z * p_d);
    public static Vector3 operator *(float p_d, Vector3 p_a) => new Vector3(p_a.x * p_d, p_a.y * p_d, p_a.z * p_d);
    public static Vector3 operator /(Vector3 p_a, float p_d) => new Vector3(p_a.x / p_d, p_a.y / p_d, p_a.z / p_d);

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

/// <summary>Unity rotation: left-handed, Euler angles applied Z, then X, then Y.</summary>
[Serializable]
public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float p_x, float p_y, float p_z, float p_w) { x = p_x; y = p_y; z = p_z; w = p_w; }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    private static Quaternion AngleAxis(double p_degrees, double p_ax, double p_ay, double p_az)
    {
        double half = p_degrees * Math.PI / 360.0;
        double s = Math.Sin(half);
        return new Quaternion((float)(p_ax * s), (float)(p_ay * s), (float)(p_az * s), (float)Math.Cos(half));
    }

    public static Quaternion Euler(float p_x, float p_y, float p_z) =>
        AngleAxis(p_y, 0, 1, 0) * AngleAxis(p_x, 1, 0, 0) * AngleAxis(p_z, 0, 0, 1);

    public static Quaternion Euler(Vector3 p_euler) => Euler(p_euler.x, p_euler.y, p_euler.z);

    public static Quaternion LookRotation(Vector3 p_forward) => LookRotation(p_forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 p_forward, Vector3 p_upwards)
    {
        Vector3 f = p_forward.normalized;
        // Unity logs a "Look rotation viewing vector is zero" message before it returns identity
        // for a zero forward vector, while this stub returns identity without any log.
        if (f.magnitude < 0.5f) return identity;
        // Yaw and pitch aim the forward axis; a roll about it then brings the up axis towards p_upwards.
        double yaw = Math.Atan2(f.x, f.z) * 180.0 / Math.PI, pitch = -Math.Asin(Math.Clamp(f.y, -1f, 1f)) * 180.0 / Math.PI;
        Quaternion q = Euler((float)pitch, (float)yaw, 0f);
        Vector3 up0 = q * Vector3.up, up = p_upwards - f * Vector3.Dot(p_upwards, f);
        if (up.magnitude < 1e-6f) return q;
        double roll = Math.Atan2(Vector3.Dot(f, Vector3.Cross(up0, up)), Vector3.Dot(up0, up)) * 180.0 / Math.PI;
        return Euler((float)pitch, (float)yaw, (float)roll);
    }

    private Quaternion Normalized()
    {
        float m = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
        return m < 1e-9f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
    }

    public static Quaternion Inverse(Quaternion p_q)
    {
        float n = p_q.x * p_q.x + p_q.y * p_q.y + p_q.z * p_q.z + p_q.w * p_q.w;
        if (n < 1e-12f) return identity;
        return new Quaternion(-p_q.x / n, -p_q.y / n, -p_q.z / n, p_q.w / n);
    }

    /// <summary>Euler angles (degrees, each in 0..360) such that Euler(eulerAngles) gives this rotation.</summary>
    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = Normalized();
            double m02 = 2 * (q.x * q.z + q.w * q.y), m22 = 1 - 2 * (q.x * q.x + q.y * q.y);
            double m12 = 2 * (q.y * q.z - q.w * q.x), m10 = 2 * (q.x * q.y + q.w * q.z);
            double m11 = 1 - 2 * (q.x * q.x + q.z * q.z), m00 = 1 - 2 * (q.y * q.y + q.z * q.z);
            double m20 = 2 * (q.x * q.z - q.w * q.y);
            double sx = Math.Clamp(-m12, -1.0, 1.0);
            double ex = Math.Asin(sx), ey, ez;
            if (Math.Sqrt(m10 * m10 + m11 * m11) > 5e-4)
            {
                ey = Math.Atan2(m02, m22);
                ez = Math.Atan2(m10, m11);
            }
            else
            {
                ey = Math.Atan2(-m20, m00);
                ez = 0;
            }
            return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
        }
    }

    private static float Wrap(double p_radians)
    {
        double d = p_radians * 180.0 / Math.PI % 360.0;
        if (d < 0) d += 360.0;
        if (d >= 359.9999 || d == 0) d = 0;
        return (float)d;
    }

    public static Quaternion operator *(Quaternion p_a, Quaternion p_b) => new Quaternion(
        p_a.w * p_b.x + p_a.x * p_b.w + p_a.y * p_b.z - p_a.z * p_b.y,
        p_a.w * p_b.y + p_a.y * p_b.w + p_a.z * p_b.x - p_a.x * p_b.z,
        p_a.w * p_b.z + p_a.z * p_b.w + p_a.x * p_b.y - p_a.y * p_b.x,
        p_a.w * p_b.w - p_a.x * p_b.x - p_a.y * p_b.y - p_a.z * p_b.z);

    public static Vector3 operator *(Quaternion p_q, Vector3 p_v)
    {
        // v + 2w(q x v) + 2 q x (q x v)
        Vector3 u = new Vector3(p_q.x, p_q.y, p_q.z);
        Vector3 t = Vector3.Cross(u, p_v) * 2f;
        return p_v + t * p_q.w + Vector3.Cross(u, t);
    }
}

[Serializable]
public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float p_r, float p_g, float p_b, float p_a = 1f) { r = p_r; g = p_g; b = p_b; a = p_a; }

    public static Color black => new Color(0f, 0f, 0f);
    public static Color blue => new Color(0f, 0f, 1f);
    public static Color green => new Color(0f, 1f, 0f);
    public static Color white => new Color(1f, 1f, 1f);
}

[Serializable]
public struct LayerMask
{
    [SerializeField] private int _mask;

    public int value { get => _mask; set => _mask = value; }

    public static implicit operator int(LayerMask p_mask) => p_mask._mask;
    public static implicit operator LayerMask(int p_value) => new LayerMask { _mask = p_value };
}

public struct Ray
{
    public Ray(Vector3 p_origin, Vector3 p_direction) { origin = p_origin; direction = p_direction.normalized; }

    public Vector3 origin { get; set; }
    public Vector3 direction { get; set; }
}

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public const float Rad2Deg = 57.29578f;
    public const float Deg2Rad = PI / 180f;

    public static float Min(float p_a, float p_b) => p_a < p_b ? p_a : p_b;
    public static int Min(int p_a, int p_b) => p_a < p_b ? p_a : p_b;
    public static float Max(float p_a, float p_b) => p_a > p_b ? p_a : p_b;
    public static int Max(int p_a, int p_b) => p_a > p_b ? p_a : p_b;
    public static float Abs(float p_f) => Math.Abs(p_f);
    public static int Abs(int p_value) => Math.Abs(p_value);
    public static float Clamp(float p_value, float p_min, float p_max) => p_value < p_min ? p_min : p_value > p_max ? p_max : p_value;
    public static int Clamp(int p_value, int p_min, int p_max) => p_value < p_min ? p_min : p_value > p_max ? p_max : p_value;
    public static float Clamp01(float p_value) => Clamp(p_value, 0f, 1f);
    public static float Atan2(float p_y, float p_x) => (float)Math.Atan2(p_y, p_x);
    public static float Sqrt(float p_f) => (float)Math.Sqrt(p_f);
    public static float Lerp(float p_a, float p_b, float p_t) => p_a + (p_b - p_a) * Clamp01(p_t);
    /// <summary>Rounds to the nearest integer; halves go to the even one (2.5 -> 2), as Unity.</summary>
    public static int RoundToInt(float p_f) => (int)Math.Round(p_f, MidpointRounding.ToEven);
    public static bool Approximately(float p_a, float p_b) =>
        Math.Abs(p_b - p_a) < Math.Max(1e-6f * Math.Max(Math.Abs(p_a), Math.Abs(p_b)), float.Epsilon * 8f);
}
