// Replacement of the maker's framework services (ElleLia.Core.Audio/Input/Management, ElleLia.Services.*): scene audio, input layout, coroutines and scene loading.
using System;
using System.Collections;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Audio.Logic;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Management.Logic;
using ElleLia.Helpers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ElleLia.Core.Audio.Logic
{
    public interface ISceneAudioManager
    {
        void Post(AK.Wwise.Event p_event, GameObject p_gameObject);
        void PostAndSwitch(AK.Wwise.Event p_event, AK.Wwise.Switch p_switch, GameObject p_gameObject);
    }

    public class SceneAudioManager : LogicManager<ISceneContainer>, ISceneAudioManager
    {
        public SceneAudioManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void Post(AK.Wwise.Event p_event, GameObject p_gameObject) => p_event?.Post(p_gameObject);

        /// <summary>Sets the switch on the emitter, then posts the event (either may be null).</summary>
        public void PostAndSwitch(AK.Wwise.Event p_event, AK.Wwise.Switch p_switch, GameObject p_gameObject)
        {
            p_switch?.SetValue(p_gameObject);
            p_event?.Post(p_gameObject);
        }
    }
}

namespace ElleLia.Core.Input.Logic
{
    public interface IInputSceneManager
    {
        GameplayInputLayout GameplayInputLayout { get; }
        event BoolDelegate EnableUiInput;
        void EnableInput();
        void DisableInput();
    }

    public class GameplayInputLayout
    {
        public InputActionHandler CombatAim { get; } = new InputActionHandler(new InputAction("CombatAim"));
        public InputActionHandler CombatAimShoot { get; } = new InputActionHandler(new InputAction("CombatAimShoot"));

        internal void SetEnabled(bool p_enabled)
        {
            foreach (InputActionHandler handler in new[] { CombatAim, CombatAimShoot })
            {
                if (p_enabled)
                    handler.Action.Enable();
                else
                    handler.Action.Disable();
            }
        }
    }

    public class InputActionHandler
    {
        public InputAction Action { get; }
        public event System.Action OnPerformed;

        public InputActionHandler(InputAction p_action)
        {
            Action = p_action;
        }

        /// <summary>Host-facing: performs the action; raises OnPerformed only while it is enabled.</summary>
        public void Perform()
        {
            if (Action.enabled)
                OnPerformed?.Invoke();
        }
    }
}

namespace ElleLia.Core.Management.Logic
{
    public interface ICoroutinesSceneManager
    {
    }

    public interface IScenesProjectManager
    {
        void LoadMainMainMenuScene();
    }
}

namespace ElleLia.Services.Input.Logic
{
    /// <summary>Scene input: gameplay actions enabled from the start.</summary>
    public class InputSceneManager : LogicManager<ISceneContainer>, IInputSceneManager
    {
        public GameplayInputLayout GameplayInputLayout { get; } = new GameplayInputLayout();
        public event BoolDelegate EnableUiInput;

        /// <summary>Host-facing: true when any EnableUiInput subscriber answers true.</summary>
        public bool IsUiInputEnabled
        {
            get
            {
                if (EnableUiInput == null)
                    return false;
                foreach (Delegate member in EnableUiInput.GetInvocationList())
                {
                    if (((BoolDelegate)member)())
                        return true;
                }
                return false;
            }
        }

        public InputSceneManager(ISceneContainer p_container) : base(p_container)
        {
            GameplayInputLayout.SetEnabled(true);
        }

        public void EnableInput() => GameplayInputLayout.SetEnabled(true);

        public void DisableInput() => GameplayInputLayout.SetEnabled(false);
    }
}

namespace ElleLia.Services.Logic
{
    /// <summary>Runs scene coroutines on the host's frame loop.</summary>
    public class CoroutinesSceneManager : LogicManager<ISceneContainer>, ICoroutinesSceneManager
    {
        public CoroutinesSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public Coroutine StartCoroutine(IEnumerator p_routine) => PlayerLoop.StartCoroutine(p_routine);
    }

    /// <summary>Records the scene that was asked to load.</summary>
    public class ScenesProjectManager : LogicManager<IProjectContainer>, IScenesProjectManager
    {
        /// <summary>Host-facing: name of the last scene loaded, or null.</summary>
        public string LoadedScene { get; private set; }

        public ScenesProjectManager(IProjectContainer p_container) : base(p_container)
        {
        }

        public void LoadMainMainMenuScene() => LoadedScene = "MainMenu";
    }
}

namespace ElleLia.Services.State
{
    // Combat imports this namespace; the framework's state services are not needed here.
    internal static class ServicesStateNamespace { }
}

namespace ElleLia.Core.Locomotion.Logic
{
    // Combat imports this namespace; locomotion comes from the game's movement module stand-in.
    internal static class LocomotionNamespace { }
}

namespace ElleLia.Core.Pool.Logic
{
    // Combat imports this namespace; no pooling is needed by the stand-ins.
    internal static class PoolNamespace { }
}
