/*
 * A UI scheme asset that builds the death panel controller, bundling the respawn and main menu
 * button sound events into a DeathUIPanelSFXCollection that is passed along with the base data.
 */
using ElleLia.Core.UI.Logic;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace ElleLia.VF.Combat.Presentation
{
    [CreateAssetMenu(menuName = "UI/Gameplay/Death Controller Scheme")]
    public class DeathUIControllerSchemeSO : PanelControllerSchemeSO
    {
        [SerializeField] private Event _respawnButtonSFX;
        [SerializeField] private Event _mainMenuButtonSFX;
        
        public override PanelController CreatePanelController(ref PanelControllerBaseData p_baseData)
        {
            // A new collection is built on every call, wrapping the asset's current serialized
            // events.
            DeathUIPanelSFXCollection sfxCollection = new(_respawnButtonSFX, _mainMenuButtonSFX);
            
            return new DeathUIController(ref p_baseData, sfxCollection);
        }
    }

    public class DeathUIPanelSFXCollection
    {
        public Event RespawnButtonSFX;
        public Event MainMenuButtonSFX;
        
        public DeathUIPanelSFXCollection(Event p_respawnButtonSFX, Event p_mainMenuButtonSFX)
        {
            RespawnButtonSFX = p_respawnButtonSFX;
            MainMenuButtonSFX = p_mainMenuButtonSFX;
        }
    }
}
