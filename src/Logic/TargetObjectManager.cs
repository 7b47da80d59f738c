/*
 * Tracks a target's health and turns incoming hits into damage, sound and blood effects, death
 * handling and queued action lists. Limb triggers report hits to LimbHitHandler, which scales
 * damage by the limb modifier. Hit then applies resistance and subtracts the result from health.
 * Health updates drive death: once health is empty, HealthUpdateHandler unsubscribes and
 * DeathHandler changes layers, plays the death sound, enables loot and raises OnDeath. Hit and die
 * action lists are only flagged there and run on the next TickElement. InitializeElement must run
 * before any hit or tick, because it fetches health and subscribes the handlers.
 */
using System;
using UnityEngine;
using Zenject;
using GameCreator.Runtime.VisualScripting;
using GameCreator.Runtime.Characters;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Services.Logic;
using ElleLia.Services.State;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Terrain.Logic;
using ElleLia.Utility;

namespace ElleLia.VF.Combat.Logic
{
    public class TargetObjectManager : LogicManager<IObjectContainer>, ITarget
    {
        protected readonly ICombatSceneManager _sceneManager;
        private readonly ITerrainSceneManager _terrain;
        private readonly TargetLimbTrigger[] _limbTriggers;
        private bool _hitAnimationEnded = true;

        protected Character Character;
        protected ILootableObjectManager LootableManager;
        protected IStatisticsObjectManager StatisticsManager;
        protected IExhaustibleStatistic HealthPoints;
        protected bool _isDead;
        private IStatistic _resistanceStat;
        private float _takeDamageCooldownTimer;

        public TargetObjectConfigSO Config { get; }
        public TargetLimbTrigger[] Limbs => _limbTriggers;
        private bool _killAtStart;
        private int  _bloodIndex;
        /// <summary>
        /// Hit and DeathHandler only set these flags, so the Actions run from TickElement and never
        /// inside the hit or death call.
        /// </summary>
        private bool _triggerHitActions = false;
        private bool _triggerDieActions = false;
        private Actions _onHitActions;
        private Actions _onDieActions;

        public bool IsDead => _isDead;
        public bool HasMaxHP => HealthPoints.IsFull;

        public event Action<ITarget, HitArgs> OnBeforeHit;
        public event Action<ITarget, HitArgs> OnHit;
        public event Action OnDeath;
        public event Action OnDeathAnimEnded;

        public TargetObjectManager(IObjectContainer p_container, TargetObjectConfigSO p_config, TargetLimbTrigger[] p_limbs,
            bool p_killAtStartup = false, Actions p_onHitActions = null, Actions p_onDieActions = null) : base(p_container)
        {
            Config = p_config;
            _killAtStart = p_killAtStartup;
            _limbTriggers = p_limbs;
            _onHitActions = p_onHitActions;
            _onDieActions = p_onDieActions;
            _sceneManager = Container.Scene.GetElement<ICombatSceneManager>();
            _terrain = Container.Scene.GetElement<ITerrainSceneManager>();
        }

        public virtual void InitializeElement()
        {
            StatisticsManager = Container.GetElement<IStatisticsObjectManager>();
            HealthPoints = StatisticsManager.GetExhaustibleStatistic(new UintID(196619u));
            // A missing resistance statistic is allowed here; Hit treats it as zero resistance.
            _resistanceStat = StatisticsManager.GetStatistic(new UintID(CombatSceneConfigSO.RESISTANCE_STAT_ID), false);

            for (var i = 0; i < _limbTriggers.Length; i++)
            {
                _limbTriggers[i].Initialize(Container);
                _limbTriggers[i].gameObject.layer = (int)LayerId.TargetLimb;
                // These subscriptions are removed in DeathHandler, so limbs stop reporting hits
                // once the target dies.
                _limbTriggers[i].OnHit += LimbHitHandler;
            }

            // Loot is optional and stays inactive until SetupLoot runs on death.
            LootableManager = Container.GetElement<ILootableObjectManager>(false);
            LootableManager?.SetActive(false);

            HealthPoints.OnValueUpdate += HealthUpdateHandler;

            Config.CharacterTypeSwitch.SetValue(Container.GameObject);
            Character = Container.GameObject.GetComponent<Character>();
        }
        
        //Handling the behavior of the character
        public virtual void TickElement()
        {
            // Die actions are checked before the empty-health return, because health is already
            // empty after death and this step would otherwise never run.
            if (_triggerDieActions)
            {
                _triggerDieActions = false;
                _onDieActions.Invoke(Container.GameObject);
            }

            if(HealthPoints.IsEmpty) return;
            
            // Kill-at-start fires on the first tick that still has health; once health is empty,
            // the early return above stops it from repeating.
            if(_killAtStart)
            {
                Kill();
                return;
            }
            
            if (_triggerHitActions)
            {
                _triggerHitActions = false;
                _onHitActions.Invoke(Container.GameObject);
            }
        }

        public void Kill()
        {
            // Removes exactly the current value, so health ends empty whatever its amount.
            HealthPoints.RemoveValue(HealthPoints.GetValue());
        }

        public void Hit(HitArgs p_args, bool p_withSFX = true)
        {
            // Listeners see the hit before health changes, so they read the pre-hit health and
            // can still change the damage.
            OnBeforeHit?.Invoke(this, p_args);

            var resistance = _resistanceStat?.GetValue(true) ?? 0f;
            // For example, damage 40 with resistance 0.25 gives 30; resistance above 1 would give
            // a negative amount, which is clamped to 0.
            var damageToApply = Mathf.Max(0f, p_args.Damage * (1f - resistance));

            HealthPoints.RemoveValue(damageToApply);

            // No hit sound plays on a lethal hit; the death path posts its own sound.
            if (p_withSFX && !HealthPoints.IsEmpty)
                PlayHitSfx();

            if(_onHitActions != null)
                _triggerHitActions = true;

            OnHit?.Invoke(this, p_args);
        }

        public void LimbHit(LimbHitArgs p_args)
        {
            Hit(p_args);
            // Blood is skipped for targets flagged to die at startup.
            if(!_killAtStart)
                SpawnBloodVfx(p_args.Hit);
        }

        private void LimbHitHandler(TargetLimbTrigger p_limb, LimbHitArgs p_args)
        {
            // Hits that arrive after health is empty are ignored.
            if (HealthPoints.IsEmpty)
                return;
            
            // For example, a limb modifier of 2 turns damage 20 into 40 before resistance is
            // applied in Hit.
            p_args.Damage = Mathf.Max(0f, p_args.Damage * p_limb.Definition.Modifier);
            LimbHit(p_args);
        }

        private void SpawnBloodVfx(RaycastHit p_hit)
        {
            // Blood effects are used round-robin, and the index wraps back to the first effect
            // after the last.
            if (_bloodIndex >= _sceneManager.Config.BloodEffects.Length)
                _bloodIndex = 0;
            var bloodEffect = _sceneManager.Config.BloodEffects[_bloodIndex];
            _bloodIndex++;
            // The yaw comes from the horizontal part of the hit normal: a normal of (0,0,1) gives
            // 180, which becomes a rotation of 270 below.
            float angle = Mathf.Atan2(p_hit.normal.x, p_hit.normal.z) * Mathf.Rad2Deg + 180;
            var bloodVfx = UnityEngine.Object.Instantiate(bloodEffect, p_hit.point, Quaternion.Euler(0, angle+90, 0));
            // The effect gets the terrain origin's height as its ground level.
            bloodVfx.GetComponent<BFX_BloodSettings>().GroundHeight = _terrain.MainTerrain.transform.position.y;
            bloodVfx.transform.localScale *= Config.BloodFxScaleMul;
        }

        private void PlayHitSfx()
        {
            _sceneManager.Config.FleshSurfaceSwitch.SetValue(Container.GameObject);
            _sceneManager.Config.CharacterHitSfxEvent.Post(Container.GameObject);
        }

        protected virtual void DeathHandler()
        {
            // Guards against running the death sequence twice.
            if (_isDead)
                return;
            _isDead = true;

            HealthPoints.SetRegenerationMode(RegenerationMode.Set);
            
            for (var i = 0; i < _limbTriggers.Length; i++) 
                _limbTriggers[i].OnHit -= LimbHitHandler;


            int newLayer = Config.ChangeToSmallInteractionAfterDeath ? 18 : 7;
            // Moving the children to a new layer changes how the dead body is treated for
            // interaction.
            Container.GameObject.ChangeChildrenLayer(newLayer);

            var saveManager = Container.Scene.Project.GetElement<ISaveProjectManager>(false);
            // The death sound is skipped while a save is loading, and plays when there is no save
            // manager at all.
            if (saveManager == null || !saveManager.IsLoadingGame)
                _sceneManager.Config.CharacterDeathSfxEvent?.Post(Container.GameObject);

            if(_onDieActions != null)
                _triggerDieActions = true;

            SetupLoot();
            PublishOnDeath();
        }

        protected void PublishOnDeath()
        {
            OnDeath?.Invoke();
        }

        protected void HealthUpdateHandler()
        {
            if (!HealthPoints.IsEmpty)
                return;

            // Unsubscribing first keeps later health updates from entering DeathHandler again.
            HealthPoints.OnValueUpdate -= HealthUpdateHandler;
            DeathHandler();
        }

        private void SetupLoot()
        {
            LootableManager?.SetActive(true);
        }
    }
}
