/*
 * Turns a raycast hit into limb damage and records the struck target container in
 * _currentTargetsHit, so a target already there is skipped; it also looks up a Surface on a
 * transform.
 */
using ElleLia.VF.Terrain.Logic;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    internal abstract partial class AttackerObjectManager
    {
        /// <summary>
        /// Hits the limb on the struck collider, once per target in an animation; a projectile brings its own
        /// damage.
        /// </summary>
        protected bool HitTarget(RaycastHit p_hitInfo, out TargetLimbTrigger p_limb, Projectile p_projectile)
        {
            p_limb = p_hitInfo.collider.GetComponent<TargetLimbTrigger>();
            // Duplicates are checked by TargetContainer rather than by limb, so a second limb of
            // an already-struck target returns false with no damage.
            if (p_limb == null || _currentTargetsHit.Contains(p_limb.TargetContainer))
                return false;

            _currentTargetsHit.Add(p_limb.TargetContainer);
            var damage = p_projectile != null ? p_projectile.Damage : GetDamage();
            p_limb.Hit(Container, p_hitInfo, damage, p_projectile, GetAttackItem());
            OnTargetHit?.Invoke(p_limb, damage);
            return true;
        }

        private static bool TryGetSurface(Transform p_transform, out Surface p_surface)
        {
            p_surface = p_transform.GetComponent<Surface>();
            // Returns false when the transform has no Surface component.
            return p_surface != null;
        }
    }
}
