/*
 * Gives the player a button that respawns them at once and then moves their feet to the nearest of
 * a fixed set of waypoint definitions. The button is looked up and wired on the first activation
 * only, and its listener stays for the panel's lifetime.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.UI.Logic;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Terrain.Waypoints.Logic;
using ElleLia.Core.Pool.Logic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ElleLia.VF.Combat.Logic;
using ElleLia.Services.Logic;

namespace ElleLia.VF.Combat.Presentation
{
    public partial class UnstuckUIController : PanelController
    {
        #region PROTECTED_METHODS
        public UnstuckUIController(ref PanelControllerBaseData p_baseData, WaypointDefinitionSO[] p_waypointDefinitions, UnstuckUISFXCollection p_sfxCollection) : base(ref p_baseData)
        {
            _waypointDefinitions = p_waypointDefinitions;
            _sfxCollection = p_sfxCollection;
            _currentCamera = Camera.main;
            _waypointsManager = SceneContainer.GetElement<IWaypointsSceneManager>();
            _movementPlayerManager = SceneContainer.Project.Player.GetElement<IMovementPlayerManager>();
            _targetPlayerManager = SceneContainer.Project.Player.GetElement<TargetPlayerManager>();
        }
        public override void ActivationLogic()
        {
            // A null check keeps repeated activations from adding the same listener again.
            if (_button == null)
            {
                _button = PanelReferences.PanelElements[(int)UnstuckUIPanelElements.Panel_Icon].GetReference<Button>("Button");
                _button.onClick.AddListener(ResetPlayer);
            }
            base.ActivationLogic();
        }
        #endregion

        #region PRIVATE_METHODS
        private void ResetPlayer()
        {
            // Waypoints are ranked by straight-line distance from the player; with distances 12
            // and 5 the second is chosen, and an empty array yields null.
            var nearestWaypoint = _waypointDefinitions
                .OrderBy(waypoint => Vector3.Distance(_waypointsManager.GetWaypointPosition(waypoint), _targetPlayerManager.Container.GameObject.transform.position))
                .FirstOrDefault();
            // The nearest waypoint is chosen before respawning, from where the player stood; with
            // no waypoints the player is respawned but not moved.
            _targetPlayerManager.InstantRespawnPlayer();

            if (nearestWaypoint != null)
            {
                Vector3 waypointPosition = _waypointsManager.GetWaypointPosition(nearestWaypoint);
                _movementPlayerManager.SetFootPosition(waypointPosition);
            }

            // The select sound is optional and is skipped when the collection has none.
            _sfxCollection.SelectButtonSFX?.Post(_currentCamera.gameObject);
        }
        #endregion
    }
}
