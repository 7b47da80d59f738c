// Stand-in for the Unity engine (UnityEngine): colliders as axis-aligned boxes, Raycast and SphereCast.
using System;

namespace UnityEngine;

/// <summary>An axis-aligned box centred on transform.position + center, of size size.</summary>
public class Collider : Component
{
    [SerializeField] private bool _enabled = true;
    [SerializeField] private bool _isTrigger;
    public Vector3 center = Vector3.zero;
    public Vector3 size = Vector3.one;

    public bool enabled { get => _enabled; set => _enabled = value; }
    public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
}

public class CapsuleCollider : Collider { }

public class CharacterController : Collider { }

public struct RaycastHit
{
    public Vector3 point { get; internal set; }
    public Vector3 normal { get; internal set; }
    public float distance { get; internal set; }
    public Collider collider { get; internal set; }
    public Transform transform => collider ? collider.transform : null;
}

public static class Physics
{
    /// <summary>Layers hit when no mask is given (all but Ignore Raycast).</summary>
    internal const int DefaultRaycastLayers = ~(1 << 2);

    public static bool Raycast(Vector3 p_origin, Vector3 p_direction, out RaycastHit p_hitInfo,
        float p_maxDistance = float.PositiveInfinity, int p_layerMask = DefaultRaycastLayers) =>
        Cast(p_origin, 0f, p_direction, out p_hitInfo, p_maxDistance, p_layerMask);

    public static bool SphereCast(Vector3 p_origin, float p_radius, Vector3 p_direction, out RaycastHit p_hitInfo,
        float p_maxDistance = float.PositiveInfinity, int p_layerMask = DefaultRaycastLayers) =>
        Cast(p_origin, Math.Max(0f, p_radius), p_direction, out p_hitInfo, p_maxDistance, p_layerMask);

    // Nearest entry of the ray into any box widened by p_radius; boxes containing the origin are skipped.
    private static bool Cast(Vector3 p_origin, float p_radius, Vector3 p_direction, out RaycastHit p_hit, float p_maxDistance, int p_mask)
    {
        p_hit = default;
        Vector3 dir = p_direction.normalized;
        if (dir.magnitude < 0.5f) return false;
        float best = float.PositiveInfinity;
        float[] o = { p_origin.x, p_origin.y, p_origin.z }, d = { dir.x, dir.y, dir.z };
        foreach (var go in PlayerLoop.Objects)
        {
            if (go.IsDestroyed || !go.activeInHierarchy || (p_mask & (1 << go.layer)) == 0) continue;
            foreach (var component in go.Components)
            {
                if (!(component is Collider col) || !col.enabled || col.IsDestroyed) continue;
                // Only the transform's position is used, so rotation and scale neither turn nor
                // scale the box, unlike Unity, where colliders follow the whole transform.
                Vector3 c = col.transform.position + col.center;
                float[] cc = { c.x, c.y, c.z }, half = { Math.Abs(col.size.x) / 2f, Math.Abs(col.size.y) / 2f, Math.Abs(col.size.z) / 2f };
                float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
                int axis = -1;
                bool inside = true, miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    // For sphere casts the box is widened by the radius on every axis, so edges
                    // and corners are hit as square. Unity sweeps a true sphere and meets rounded
                    // corners.
                    float min = cc[i] - half[i] - p_radius, max = cc[i] + half[i] + p_radius;
                    if (o[i] <= min || o[i] >= max) inside = false;
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < min || o[i] > max) miss = true;
                        continue;
                    }
                    float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tEnter) { tEnter = t1; axis = i; }
                    if (t2 < tExit) tExit = t2;
                }
                if (miss || inside || axis < 0 || tEnter > tExit || tEnter < 0f || tEnter > p_maxDistance || tEnter >= best) continue;
                best = tEnter;
                var normal = Vector3.zero;
                if (axis == 0) normal.x = d[0] > 0 ? -1f : 1f;
                else if (axis == 1) normal.y = d[1] > 0 ? -1f : 1f;
                else normal.z = d[2] > 0 ? -1f : 1f;
                // Point on the original box surface nearest the sphere centre at contact.
                Vector3 at = p_origin + dir * tEnter;
                var point = new Vector3(
                    Mathf.Clamp(at.x, cc[0] - half[0], cc[0] + half[0]),
                    Mathf.Clamp(at.y, cc[1] - half[1], cc[1] + half[1]),
                    Mathf.Clamp(at.z, cc[2] - half[2], cc[2] + half[2]));
                p_hit = new RaycastHit { point = point, normal = normal, distance = tEnter, collider = col };
            }
        }
        return best < float.PositiveInfinity;
    }
}
