/*
 * Declares the death panel's element enum and the death panel controller's fields: the input,
 * scenes, audio and player-target managers, its sound collection and camera, and the two buttons
 * and HUD controller, which unlike the others are not readonly.
 */
using ElleLia.Core.Audio.Logic;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Management.Logic;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.UI.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Combat.Presentation
{
    /// <summary>
    /// Elements of the death panel, in the order of its panel references.
    /// </summary>
    public enum DeathUIElement
    {
        /// <summary>
        /// This shares its name with the death panel's root object in Scene.
        /// </summary>
        Panel_DeathUI
    }

    public partial class DeathUIController
    {
        private readonly IInputSceneManager _inputSceneManager;
        private readonly IScenesProjectManager _scenesManager;
        private readonly TargetPlayerManager _targetPlayerManager;
        private readonly ISceneAudioManager _audioManager;
        private readonly DeathUIPanelSFXCollection _sfxCollection;
        private readonly Camera _currentCamera;
        /// <summary>
        /// Scene names the two button objects Btn_Respawn and Btn_MainMenu.
        /// </summary>
        private Button _respawnGameButton;
        private Button _mainMenuButton;
        private HUDPanelController _hudController;
    }
}
