/*
 * Runs attacks from animation events. When the animator publishes the attack event, a sphere cast
 * from the origin and direction that subclasses define finds the first object on the combat hit
 * layers, and that object's layer decides whether terrain, target-limb or surface handling runs.
 * Scene services are fetched in the constructor, while animator and statistics lookups wait for
 * InitializeElement. Terrain and surface hits set a shared block flag that TickElement clears
 * after about one second.
 */
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Audio.Logic;
using ElleLia.Core.Management.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Terrain.Data;
using ElleLia.VF.Terrain.Logic;
using ElleLia.VF.Visualization.Logic;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using ElleLia.VF.Combat.Data;

namespace ElleLia.VF.Combat.Logic
{
    internal abstract partial class AttackerObjectManager : LogicManager<IObjectContainer>, IAttacker
    {
        protected readonly ICoroutinesSceneManager _coroutines;
        protected readonly ICombatSceneManager _combat;
        protected readonly ITerrainSceneManager _terrain;
        protected readonly ISceneAudioManager _audioManager;

        /// <summary>
        /// Emptied by AnimationStartedHandler at the start of every animation.
        /// </summary>
        protected readonly List<IObjectContainer> _currentTargetsHit = new();
        protected IAnimatorObjectManager _animatorManager;

        /// <summary>
        /// Set after a terrain or surface hit and cleared by TickElement once _blockTimer reaches
        /// one second; while it is set, HitTerrain and HitSurface return false and play no effects.
        /// </summary>
        protected bool _blockHit;
        protected float _blockTimer;

        /// <summary>
        /// These stay null unless InitializeElement finds both the statistics manager and the
        /// matching stat IDs.
        /// </summary>
        [CanBeNull] protected IStatisticsObjectManager _statistics;
        [CanBeNull] protected IStatistic _attackDamageStat;
        [CanBeNull] protected IStatistic _attackRangeStat;

        public AttackerObjectConfigSO Config { get; }

        protected abstract Vector3 AttackRaycastOrigin { get; }
        protected abstract Vector3 AttackRaycastDirection { get; }

        protected AttackerObjectManager(IObjectContainer p_container, AttackerObjectConfigSO p_config)
            : base(p_container)
        {
            Config = p_config;
            _coroutines = p_container.Scene.GetElement<ICoroutinesSceneManager>(true);
            _combat = p_container.Scene.GetElement<ICombatSceneManager>(true);
            _terrain = p_container.Scene.GetElement<ITerrainSceneManager>(true);
            _audioManager = p_container.Scene.GetElement<ISceneAudioManager>(true);
        }

        public virtual void InitializeElement()
        {
            // DisposeElement relies on this having run, since it unsubscribes through
            // _animatorManager without a null check.
            _animatorManager = Container.GetElement<IAnimatorObjectManager>(true);
            _animatorManager.Events.OnAnimationEvent += AttackEventPublishedHandler;

            _animatorManager.OnAnimationStarted += AnimationStartedHandler;
            _animatorManager.OnAnimationEnded += AnimationEndedHandler;

            // Looked up as optional, so an attacker without statistics still works using the
            // Config defaults.
            _statistics = Container.GetElement<IStatisticsObjectManager>(false);

            if (_statistics != null)
            {
                _attackDamageStat = _statistics.GetStatistic(new UintID(CombatSceneConfigSO.ATTACK_DAMAGE_STAT_ID), false);
                _attackRangeStat = _statistics.GetStatistic(new UintID(CombatSceneConfigSO.ATTACK_RANGE_STAT_ID), false);
            }
        }

        public virtual void DisposeElement()
        {
            _animatorManager.Events.OnAnimationEvent -= AttackEventPublishedHandler;
            _animatorManager.OnAnimationStarted -= AnimationStartedHandler;
            _animatorManager.OnAnimationEnded -= AnimationEndedHandler;
        }

        public virtual void TickElement()
        {
            if (_blockHit)
            {
                _blockTimer += Time.deltaTime;

                // The timer only advances while blocked and restarts from zero, so each block
                // lasts about one second of game time, roughly 60 ticks at 60 frames per second.
                if (_blockTimer >= 1.0f)
                {
                    _blockTimer = 0.0f;
                    _blockHit = false;
                }
            }
        }
        
        protected abstract AK.Wwise.Event GetToolHitEvent();

        protected virtual Item GetAttackItem()
        {
            return null;
        }

        public event System.Action<TargetLimbTrigger, float> OnTargetHit;
        public event BoolDelegate CanAttackDelegate;

        public float GetDamage()
        {
            // Uses the damage stat when one was found, otherwise Config.DefaultDamage; with no
            // statistics manager, for example, the result is always the config default.
            return _attackDamageStat?.GetValue(true, true) ?? Config.DefaultDamage;
        }

        public float GetRange()
        {
            return _attackRangeStat?.GetValue(true, true) ?? Config.DefaultAttackRange;
        }

        protected virtual void AnimationStartedHandler(string p_animationName)
        {
            _currentTargetsHit.Clear();
        }

        protected virtual void AnimationEndedHandler(string p_animationName)
        {
            
        }

        protected virtual void AttackEventPublishedHandler(string p_animEvent)
        {
            // Only the animation event whose name equals the combat config's attack event triggers
            // a cast; any other event is ignored.
            if (p_animEvent == _combat.Config.AttackAnimEvent.Name)
                RaycastAttack();
        }

        protected void RaycastAttack()
        {
            // With no handlers the attack always proceeds; with handlers, a false result from
            // InvokeAllMembers cancels it before any physics query.
            if (CanAttackDelegate != null &&
                CanAttackDelegate.InvokeAllMembers() == false)
                return;

            // SphereCast reports only the first hit, so at most one object is handled per attack
            // event, and nothing happens if no object on HitLayers lies within GetRange.
            if (Physics.SphereCast(AttackRaycastOrigin, _combat.Config.AttackRaycastRadius,
                    AttackRaycastDirection,
                    out RaycastHit hitInfo, GetRange(),
                    _combat.Config.HitLayers))
            {
                // The hit layer picks the handling: terrain, a target limb, and every other layer in
                // the mask is treated as a surface.
                switch (hitInfo.transform.gameObject.layer)
                {
                    case (int)LayerId.Terrain:
                        HitTerrain(hitInfo);
                        break;

                    case (int)LayerId.TargetLimb:

                        HitTarget(hitInfo, out TargetLimbTrigger _, null);
                        break;

                    default:
                        HitSurface(hitInfo, out Surface _);
                        break;
                }
            }
        }

        protected bool HitTerrain(RaycastHit hitInfo)
        {
            // Returns false without effects while blocked, or when the terrain has no surface data
            // at the hit point.
            if (_blockHit)
                return false;

            TerrainSurfaceData surfaceData = _terrain.GetSurfaceDataFromTerrainPoint(hitInfo.point);

            if (surfaceData == null)
                return false;

            GameObject hitVfx = surfaceData.GetRandomHitVfx();

            // A missing VFX skips only the visual effect; the sound still plays and the block is
            // still set.
            if (hitVfx != null)
                hitVfx.SpawnVfx(hitInfo.point, Vector3.one, 5f);

            SetHitSurfaceSFX(hitInfo, surfaceData.SurfaceSwitch);

            _blockHit = true;

            return true;
        }

        protected bool HitSurface(RaycastHit hitInfo, out Surface surface)
        {
            // Short-circuit evaluation skips TryGetSurface while blocked and leaves surface
            // unassigned, so it is set to null before returning false.
            if (_blockHit || !TryGetSurface(hitInfo.transform, out surface))
            {
                surface = null;
                return false;
            }

            SetHitSurfaceSFX(hitInfo, surface.Config.SurfaceSwitch);

            GameObject hitVfx = surface.Config.GetRandomHitVfx();

            if (hitVfx != null)
                hitVfx.SpawnVfx(hitInfo.point, hitInfo.normal, 5f);

            _blockHit = true;

            return true;
        }

        private void SetHitSurfaceSFX(RaycastHit p_hitInfo, AK.Wwise.Switch p_switch)
        {
            // A temporary GameObject placed at the hit point serves as the emitter for both audio
            // posts.
            GameObject hitObject = new("Hit Position") { transform = { position = p_hitInfo.point } };
            AK.Wwise.Event hitEvent = GetToolHitEvent();

            // Posts the tool's hit event with the surface switch, then the terrain config's
            // general hit event, both on the same emitter.
            _audioManager.PostAndSwitch(hitEvent, p_switch, hitObject);
            _audioManager.Post(_terrain.Config.HitEvent, hitObject);
            
            Object.Destroy(hitObject, 5f);
        }
    }
}
