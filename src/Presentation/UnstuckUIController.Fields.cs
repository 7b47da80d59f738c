/*
 * Declares the unstuck panel's element enum and the unstuck controller's fields: its waypoint
 * definitions, sound collection and camera, the waypoints, movement and player-target managers,
 * and the one button, which alone is not readonly.
 */
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Terrain.Waypoints.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Combat.Presentation
{
    /// <summary>
    /// Elements of the unstuck panel, in the order of its panel references.
    /// </summary>
    public enum UnstuckUIPanelElements
    {
        /// <summary>
        /// This shares its name with the unstuck panel's root object in Scene.
        /// </summary>
        Panel_Icon
    }

    public partial class UnstuckUIController
    {
        private readonly WaypointDefinitionSO[] _waypointDefinitions;
        private readonly UnstuckUISFXCollection _sfxCollection;
        private readonly Camera _currentCamera;
        private readonly IWaypointsSceneManager _waypointsManager;
        private readonly IMovementPlayerManager _movementPlayerManager;
        private readonly TargetPlayerManager _targetPlayerManager;
        private Button _button;
    }
}
