/*
 * Shows a death panel when the player manager raises OnDeath, and offers a respawn or a return to
 * the main menu. Managers are resolved from the scene container in the constructor, while the
 * button and HUD lookups wait until OnStart, which also subscribes to OnDeath; OnDispose removes
 * both event subscriptions. Before the panel shows, the HUD is hidden and the cursor is enabled,
 * and the buttons get their listeners on activation. Deactivation removes the listeners and
 * pre-deactivation turns the cursor off again, so clicks reach the handlers only while the panel
 * is up.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Audio.Logic;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Management.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.UI.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Combat.Presentation
{
    public partial class DeathUIController : PanelController
    {
        #region PROTECTED_METHODS
        public DeathUIController(ref PanelControllerBaseData p_baseData, DeathUIPanelSFXCollection p_sfxCollection) : base(ref p_baseData)
        {
            _inputSceneManager = SceneContainer.GetElement<IInputSceneManager>();
            _scenesManager = SceneContainer.Project.GetElement<IScenesProjectManager>();
            _targetPlayerManager = SceneContainer.Project.Player.GetElement<TargetPlayerManager>();

            // UI input is reported as enabled exactly when this panel is active, through
            // IsUiInputEnabled.
            _inputSceneManager.EnableUiInput += IsUiInputEnabled;
            _audioManager = SceneContainer.GetElement<ISceneAudioManager>();
            _sfxCollection = p_sfxCollection;
            // The main camera is cached once and used as the game object each button sound is
            // posted on.
            _currentCamera = Camera.main;
        }
        public override void OnStart()
        {
            _respawnGameButton = PanelReferences.PanelElements[(int)DeathUIElement.Panel_DeathUI].GetReference<Button>("Btn_Respawn");
            _mainMenuButton = PanelReferences.PanelElements[(int)DeathUIElement.Panel_DeathUI].GetReference<Button>("Btn_MainMenu");

            _hudController = SceneContainer.GetElement<IUiSceneManager>().GetPanel<HUDPanelController>();
            _targetPlayerManager.OnDeath += PlayerDeathHandler;
        }
        public override void OnDispose()
        {
            _targetPlayerManager.OnDeath -= PlayerDeathHandler;
            _inputSceneManager.EnableUiInput -= IsUiInputEnabled;
        }
        public override void ActivationLogic()
        {
            base.ActivationLogic();
            _respawnGameButton.onClick.AddListener(ClickedRespawnHandler);
            _mainMenuButton.onClick.AddListener(MainMenuButtonHandler);
        }
        public override void PreActivationLogic()
        {
            base.PreActivationLogic();
            // The HUD may be absent, hence the null check; the 0.25 duration matches the one used
            // when respawning shows the HUD again.
            _hudController?.ShowHidePanel(false, 0.25f);
            SetCursorAvailability(true);
        }
        public override void DeactivationLogic()
        {
            base.DeactivationLogic();

            _respawnGameButton.onClick.RemoveListener(ClickedRespawnHandler);
            _mainMenuButton.onClick.RemoveListener(MainMenuButtonHandler);
        }
        public override void PreDeactivationLogic()
        {
            base.PreDeactivationLogic();
            SetCursorAvailability(false);
        }
        #endregion

        #region PRIVATE_METHODS
        private bool IsUiInputEnabled()
        {
            return IsActive;
        }
        private void PlayerDeathHandler()
        {
            ShowHidePanel(true);
        }
        private void ClickedRespawnHandler()
        {
            _audioManager.Post(_sfxCollection.RespawnButtonSFX, _currentCamera.gameObject);
            // Respawn runs before the HUD returns and the panel hides; hiding the panel then runs
            // the deactivation steps that drop the listeners and the cursor.
            _targetPlayerManager.Respawn();
            _hudController?.ShowHidePanel(true, 0.25f);
            ShowHidePanel(false);

        }
        private void MainMenuButtonHandler()
        {
            _audioManager.Post(_sfxCollection.MainMenuButtonSFX, _currentCamera.gameObject);
            // The panel is not hidden on this path, so the cursor is turned off here before the
            // scene changes.
            SetCursorAvailability(false);
            // The main menu scene loads only after the one second HUD fade finishes, or at once
            // without a HUD.
            if (_hudController == null)
            {
                _scenesManager.LoadMainMainMenuScene();
                return;
            }
            _hudController.FadeOut(1, () => { _scenesManager.LoadMainMainMenuScene(); });
        }
        #endregion
    }
}
