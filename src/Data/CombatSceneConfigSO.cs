/*
 * Scene-wide combat settings kept in one inspector asset: the hit layer mask, the raycast radius,
 * launch forces and damage modifiers for thrown and shot items, animation definitions, blood
 * effects, Wwise events and switches, and item categories. Each field is exposed read-only through
 * a property, and the only logic is a two-handed category lookup. Layer and statistic ids are
 * compile-time constants, so code can read them without an asset instance.
 */
using AK.Wwise;
using ElleLia.Core.Animator.Data;
using ElleLia.VF.Items.Data;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Configs/Combat/Combat Scene Config", fileName = "Combat_Scene_Config", order = 0)]
    public class CombatSceneConfigSO : ScriptableObject
    {
        public LayerMask HitLayers => _hitLayers;

        public float DefaultTakeDamageAnimCooldown => _defaultTakeDamageAnimCooldown;

        public float AttackRaycastRadius => _attackRaycastRadius;
        
        public float ThrowableForce => _throwableForce;
        public float ThrowableAttackModifier => _throwableAttackModifier;
        public float ShootableForce => _shootableForce;
        public float ShootableAttackModifier => _shootableAttackModifier;

        public AnimationEventDefinitionSO AttackAnimEvent => _attackAnimEvent;
        public AnimationActionSO AttackAnimDefinition => _attackAnimDefinition;
        public AnimationActionSO TakeDamageAnimDefinition => _takeDamageAnimDefinition;
        public AnimationActionSO DeathAnimationDefinition => _deathAnimationDefinition;
        public AnimationActionSO AimStartAnimationDefinition => _aimStartAnimationDefinition;
        public AnimationActionSO AimLoopAnimationDefinition => _aimLoopAnimationDefinition;
        public AnimationActionSO AimCancelAnimationDefinition => _aimCancelAnimationDefinition;
        public AnimationActionSO AimShootAnimationDefinition => _aimShootAnimationDefinition;
        public AnimationActionSO ReloadAnimationDefinition => _reloadAnimationDefinition;

        public GameObject[] BloodEffects => _bloodEffects;
        public GameObject BloodAttackedEffect => _bloodAttackedEffect;
        
        public float PlayerLowHealthAudioThreshold => _playerLowHealthAudioThreshold;
        public Event PlayerLowHealthSfxEvent => _playerLowHealthSfxEvent;
        public Switch FleshSurfaceSwitch => _fleshSurfaceSwitch;
        public Event CharacterHitSfxEvent => _characterHitSfxEvent;
        public Event CharacterDeathSfxEvent => _characterDeathSfxEvent;

        public ItemCategorySO ArrowCategory => _arrowCategory;
        public ItemCategorySO BowsCategory => _bowsCategory;
        public ItemCategorySO ShieldCategory => _shieldCategory;

        /// <summary>
        /// Scans the two-handed list with Unity's object equality, so a category counts only when
        /// that same asset is listed. An empty list gives false for any input.
        /// </summary>
        public bool IsCategoryTwoHanded(ItemCategorySO p_itemCategory)
        {
            foreach (var category in _twoHandedCategories)
            {
                if (category == p_itemCategory) return true;
            }

            return false;
        }
        
        [SerializeField] private LayerMask _hitLayers;

        /// <summary>
        /// The inspector limits this to 0–10, and it starts at 2.
        /// </summary>
        [SerializeField, Range(0, 10)] private float _defaultTakeDamageAnimCooldown = 2;
        
        [SerializeField, Range(0, 0.1f)] private float _attackRaycastRadius = 0.025f;

        /// <summary>
        /// The inspector keeps forces within 1–50 and modifiers within 1–5. By default thrown items
        /// get force 15 and modifier 2, and shot items get force 5 and modifier 1.
        /// </summary>
        [SerializeField, Range(1, 50)] private float _throwableForce = 15;
        [SerializeField, Range(1, 5)] private float _throwableAttackModifier = 2;
        
        [SerializeField, Range(1, 50)] private float _shootableForce = 5;
        [SerializeField, Range(1, 5)] private float _shootableAttackModifier = 1;
        
        
        /// <summary>
        /// These are plain asset references, so a property returns null for any slot left
        /// unassigned in the inspector.
        /// </summary>
        [SerializeField] private AnimationEventDefinitionSO _attackAnimEvent;
        [SerializeField] private AnimationActionSO _attackAnimDefinition;
        [SerializeField] private AnimationActionSO _takeDamageAnimDefinition;
        [SerializeField] private AnimationActionSO _deathAnimationDefinition;
        [SerializeField] private AnimationActionSO _aimStartAnimationDefinition;
        [SerializeField] private AnimationActionSO _aimLoopAnimationDefinition;
        [SerializeField] private AnimationActionSO _aimCancelAnimationDefinition;
        [SerializeField] private AnimationActionSO _aimShootAnimationDefinition;
        [SerializeField] private AnimationActionSO _reloadAnimationDefinition;
        
        [SerializeField] private string _testSpearAnimName;

        /// <summary>
        /// The array can be empty when no prefabs are assigned in the inspector.
        /// </summary>
        [SerializeField] private GameObject[] _bloodEffects;
        [SerializeField] private GameObject _bloodAttackedEffect;
        
        /// <summary>
        /// A fraction that the inspector limits to 0–1, with a default of 0.2.
        /// </summary>
        [SerializeField, Range(0, 1)] private float _playerLowHealthAudioThreshold = 0.2f;
        [SerializeField] private Event _playerLowHealthSfxEvent;
        
        /// <summary>
        /// Space only adds a gap in the inspector above this audio group.
        /// </summary>
        [Space, SerializeField] private Switch _fleshSurfaceSwitch;
        [SerializeField] private Event _characterHitSfxEvent;
        [SerializeField] private Event _characterDeathSfxEvent;

        [SerializeField] private ItemCategorySO _arrowCategory;
        [SerializeField] private ItemCategorySO _bowsCategory;
        [SerializeField] private ItemCategorySO _shieldCategory;
        /// <summary>
        /// Read only by IsCategoryTwoHanded and not exposed in any other way.
        /// </summary>
        [SerializeField] private ItemCategorySO[] _twoHandedCategories;

        /// <summary>
        /// Name and id pairs must match the project layer settings.
        /// </summary>
        public const string TARGET_LAYER = "Target";
        public const int TARGET_LAYER_ID = 15;
        
        public const string PROJECTILE_LAYER = "Projectile";
        /// <summary>
        /// Projectile.Launch writes this number straight into gameObject.layer, so it must be a
        /// valid layer index in 0–31.
        /// </summary>
        public const int PROJECTILE_LAYER_ID = 16;

        /// <summary>
        /// Fixed statistic identifiers. As constants they are shared by every config asset and
        /// cannot be changed in the inspector.
        /// </summary>
        public const uint ATTACK_DAMAGE_STAT_ID = 196634;
        public const uint ATTACK_RANGE_STAT_ID = 196642;
        public const uint RESISTANCE_STAT_ID = 196635;
    }
}
