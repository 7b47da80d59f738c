/*
 * Holds player-specific target settings on top of TargetObjectConfigSO. It covers the respawn
 * waypoint, the death, wake-up and idle hand animations, a layer mask, an unconsciousness duration
 * and a navigation definition for the death pouch. Each is a serialized field exposed through a
 * read-only property.
 */
using ElleLia.Core.Animator.Data;
using ElleLia.VF.Compass.Data;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Terrain.Waypoints.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    [CreateAssetMenu(menuName = "Configs/Combat/Player Target Config", fileName = "Target_Player_Config")]
    public sealed class PlayerTargetConfigSO : TargetObjectConfigSO
    {
        [SerializeField] private WaypointDefinitionSO _respawnWaypoint;
        [SerializeField] private AnimationDataSO _deathAnimation;
        [SerializeField] private AnimationDataSO _wakeUpAnimation;
        /// <summary>
        /// Stored as a byte, so the unconsciousness duration ranges from 0 to 255 hours.
        /// </summary>
        [SerializeField] private byte _unconsciousnessTimeInHours;
        [SerializeField] private AnimationDataSO _idleHandAnimation;
        [SerializeField] private LayerMask _layerMask; 
        [SerializeField] private NavigationObjectDefinitionSO _deathPouchNavigationDefinition;

        public LayerMask LayerMask => _layerMask;
        public WaypointDefinitionSO RespawnWaypoint => _respawnWaypoint;
        public AnimationDataSO DeathAnimation => _deathAnimation;
        public AnimationDataSO WakeUpAnimation => _wakeUpAnimation;
        public AnimationDataSO IdleHandAnimation => _idleHandAnimation;
        public byte UnconsciousnessTimeInHours => _unconsciousnessTimeInHours;
        public NavigationObjectDefinitionSO DeathPouchNavigationDefinition => _deathPouchNavigationDefinition;
    }
}
