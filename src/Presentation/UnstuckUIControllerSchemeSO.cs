/*
 * A UI scheme asset that builds the unstuck panel controller from a serialized list of waypoint
 * definitions and a serializable sound collection.
 */
using Event = AK.Wwise.Event;
using ElleLia.Core.UI.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Presentation
{
    [CreateAssetMenu(menuName = "UI/Menu/Gameplay Menu Unstuck Panel Controller")]
    public class UnstuckUIControllerSchemeSO : PanelControllerSchemeSO
    {
        [SerializeField] private WaypointDefinitionSO[] _waypointDefinitions;
        [SerializeField] private UnstuckUISFXCollection _sfxCollection;
        
        public override PanelController CreatePanelController(ref PanelControllerBaseData p_baseData)
        {
            // Every controller built from this asset receives the same array and collection
            // instances rather than copies.
            return new UnstuckUIController(ref p_baseData, _waypointDefinitions, _sfxCollection);
        }
    }
    
    [System.Serializable] 
    public class UnstuckUISFXCollection
    {
        public Event SelectButtonSFX;
    }
}
