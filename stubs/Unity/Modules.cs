// Stand-in for Unity packages (UnityEngine.Events, UnityEngine.UI, UnityEngine.InputSystem): UnityEvent, Button, InputAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction p_call) => _listeners.Add(p_call);
        public void RemoveListener(UnityAction p_call) => _listeners.Remove(p_call);

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray()) listener?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        [SerializeField] private Events.UnityEvent _onClick = new Events.UnityEvent();

        public Events.UnityEvent onClick { get => _onClick; set => _onClick = value; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private bool _pressed;

        /// <summary>
        /// The name argument is ignored in this stub, unlike the Input System's InputAction, which
        /// keeps it as the action's name.
        /// </summary>
        public InputAction(string p_name = null) { }

        public bool enabled { get; private set; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        /// <summary>False while disabled.</summary>
        public bool IsPressed() => enabled && _pressed;
        /// <summary>Host-facing: holds or releases the bound control.</summary>
        public void SetPressed(bool p_pressed) => _pressed = p_pressed;
    }
}
