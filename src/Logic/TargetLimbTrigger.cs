/*
 * Sits on one limb collider of a target, stores the container that owns the limb, and turns a hit
 * into LimbHitArgs raised through OnHit.
 */
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Items.Data;
using UnityEngine;
namespace ElleLia.VF.Combat.Logic
{
    [RequireComponent(typeof(Collider))]
    public class TargetLimbTrigger : MonoBehaviour
    {
        [SerializeField]
        private TargetLimbDefinitionSO _definition;
        [SerializeField]
        private ProjectileSize _stickingProjectileMinSize = ProjectileSize.Large;

        public event Action<TargetLimbTrigger, LimbHitArgs> OnHit;

        private IObjectContainer _targetContainer;

        public TargetLimbDefinitionSO Definition => _definition;
        public IObjectContainer TargetContainer => _targetContainer;
        /// <summary>
        /// Fetches the component on every access; RequireComponent keeps one present.
        /// </summary>
        public Collider Collider => GetComponent<Collider>();
        public ProjectileSize StickingProjectileMinSize => _stickingProjectileMinSize;

        public void Initialize(IObjectContainer p_target)
        {
            _targetContainer = p_target;
            // Sets the collider to non-trigger, while TargetObjectInstaller.SetLimbsLayers sets it
            // to trigger, so the call that runs last decides.
            Collider.isTrigger = false;
        }

        /// <summary>
        /// Bundles attacker, hit, damage and the optional projectile and item into one argument
        /// object and does nothing when OnHit has no subscribers.
        /// </summary>
        public void Hit(IObjectContainer p_attacker, RaycastHit p_hit, float p_damage, Projectile p_projectile = null, Item p_attackItem = null)
        {
            var args = new LimbHitArgs(p_attacker, p_hit, p_damage, p_projectile, p_attackItem);
            OnHit?.Invoke(this, args);
        }
    }
}
