// Stand-in for the Unity engine (UnityEngine): inspector attributes, camera, animator, trail renderer, terrain, screen, debug, inspector.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute
{
    public string menuName { get; set; }
    public string fileName { get; set; }
    public int order { get; set; }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class MinAttribute : Attribute
{
    /// <summary>
    /// The value is discarded here, while Unity's MinAttribute keeps it in its public min field.
    /// </summary>
    public MinAttribute(float p_min) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute
{
    /// <summary>
    /// Both bounds are discarded here, while Unity's RangeAttribute keeps them in its public min
    /// and max fields.
    /// </summary>
    public RangeAttribute(float p_min, float p_max) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute : Attribute
{
    /// <summary>
    /// The text is discarded here, while Unity's TooltipAttribute keeps it in its public tooltip
    /// field.
    /// </summary>
    public TooltipAttribute(string p_tooltip) { }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class SpaceAttribute : Attribute
{
    public SpaceAttribute() { }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponentAttribute : Attribute
{
    internal readonly Type RequiredType;
    public RequireComponentAttribute(Type p_requiredComponent) { RequiredType = p_requiredComponent; }
}

public class TrailRenderer : Component
{
    [SerializeField] private bool _enabled = true;
    [SerializeField] private bool _emitting = true;
    [SerializeField] private float _time = 5f;

    public bool enabled { get => _enabled; set => _enabled = value; }
    public bool emitting { get => _emitting; set => _emitting = value; }
    public float time { get => _time; set => _time = value; }
}

public class Terrain : Behaviour { }

public class Camera : Behaviour
{
    [SerializeField] private float _nearClipPlane = 0.3f;
    [SerializeField] private float _fieldOfView = 60f;

    /// <summary>First enabled camera on an active object tagged "MainCamera".</summary>
    public static Camera main => PlayerLoop.Objects
        .Where(go => !go.IsDestroyed && go.activeInHierarchy && go.CompareTag("MainCamera"))
        .SelectMany(go => go.Components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.IsDestroyed);

    public float nearClipPlane { get => _nearClipPlane; set => _nearClipPlane = value; }
    /// <summary>Vertical field of view in degrees.</summary>
    public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }

    /// <summary>Pinhole projection: screen pixels (x, y) and z = distance in front of the camera to world space.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 p_position)
    {
        float halfHeight = p_position.z * (float)Math.Tan(_fieldOfView * Mathf.Deg2Rad / 2f);
        float halfWidth = halfHeight * Screen.width / Screen.height;
        var local = new Vector3((p_position.x / Screen.width * 2f - 1f) * halfWidth, (p_position.y / Screen.height * 2f - 1f) * halfHeight, p_position.z);
        return transform.position + transform.rotation * local;
    }
}

public struct AnimatorStateInfo
{
    public float normalizedTime { get; internal set; }
}

public class Animator : Behaviour
{
    /// <summary>Progress of the current state (set by the Core animator stand-in).</summary>
    internal float NormalizedTime { get; set; }
    /// <summary>Set by StopPlayback; cleared when enabled is set true again.</summary>
    internal bool IsPlaybackStopped { get; set; }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int p_layerIndex) => new AnimatorStateInfo { normalizedTime = NormalizedTime };
    public void StopPlayback() => IsPlaybackStopped = true;
    internal override void OnEnabled() => IsPlaybackStopped = false;
}

public static class Screen
{
    /// <summary>
    /// The size is fixed at 1920 by 1080 here, while Unity reports the current window or screen
    /// size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
}

public static class Debug
{
    public static void Log(object p_message) => Console.WriteLine(p_message);
    public static void LogWarning(object p_message) => Console.WriteLine("[Warning] " + p_message);
    public static void LogError(object p_message) => Console.WriteLine("[Error] " + p_message);
    /// <summary>
    /// DrawRay and DrawLine do nothing here, while in Unity they draw lines in the Scene view.
    /// </summary>
    public static void DrawRay(Vector3 p_start, Vector3 p_dir, Color p_color = default, float p_duration = 0f) { }
    public static void DrawLine(Vector3 p_start, Vector3 p_end, Color p_color = default, float p_duration = 0f) { }
}

/// <summary>Stands in for the editor's inspector: sets serialized fields by name.</summary>
public static class Inspector
{
    /// <summary>Sets field p_field (private fields of base classes too; for [field: SerializeField]
    /// auto-properties the property name works) to p_value, converting numbers, enums, collections
    /// and implicit conversions; returns p_target for chaining.</summary>
    public static T Set<T>(this T p_target, string p_field, object p_value) where T : class
    {
        if (p_target == null) throw new ArgumentNullException(nameof(p_target));
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        FieldInfo field = null;
        for (var t = p_target.GetType(); t != null && field == null; t = t.BaseType)
            field = t.GetField(p_field, flags) ?? t.GetField($"<{p_field}>k__BackingField", flags);
        if (field == null) throw new ArgumentException($"{p_target.GetType().Name} has no field '{p_field}'.");
        field.SetValue(p_target, Convert(p_value, field.FieldType));
        return p_target;
    }

    private static object Convert(object p_value, Type p_type)
    {
        if (p_value == null || p_type.IsInstanceOfType(p_value)) return p_value;
        if (p_type.IsEnum) return Enum.ToObject(p_type, p_value);
        if (p_type.IsPrimitive && p_value is IConvertible) return System.Convert.ChangeType(p_value, p_type);
        var op = p_type.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Concat(p_value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == p_type && m.GetParameters()[0].ParameterType.IsInstanceOfType(p_value));
        if (op != null) return op.Invoke(null, new[] { p_value });
        if (p_value is IEnumerable items && Serialization.ElementType(p_type) is Type element)
            return Serialization.MakeCollection(p_type, items.Cast<object>().Select(i => Convert(i, element)).ToList());
        return p_value;
    }
}
