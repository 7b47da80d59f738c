// Stand-in for Game Creator 2 (GameCreator.Runtime): the character component, the gesture settings, and the
// visual-scripting trigger that enables and updates its event and runs its actions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCreator.Runtime.Characters
{
    public class Character : MonoBehaviour
    {
    }

    public struct ConfigGesture
    {
        public float TransitionIn { get; set; }
        public float TransitionOut { get; set; }
        public float Speed { get; set; }
    }
}

namespace GameCreator.Runtime.VisualScripting
{
    public class Actions : MonoBehaviour
    {
        /// <summary>
        /// What the action list does, set by the host; each runs with the self object.
        /// </summary>
        public List<Action<GameObject>> Instructions = new();
        public int RunCount { get; private set; }

        public void Invoke(GameObject p_self = null)
        {
            RunCount++;
            foreach (var instruction in Instructions)
                instruction(p_self);
        }
    }

    [Serializable]
    public abstract class Event
    {
        protected virtual void OnEnable(Trigger p_trigger)
        {
        }

        protected virtual void OnUpdate(Trigger p_trigger)
        {
        }

        internal void Enable(Trigger p_trigger) => OnEnable(p_trigger);
        internal void Update(Trigger p_trigger) => OnUpdate(p_trigger);
    }

    public class Trigger : MonoBehaviour
    {
        [SerializeField] private Event _triggerEvent;
        [SerializeField] private Actions _actions;

        private void Awake() => _triggerEvent?.Enable(this);

        private void Update() => _triggerEvent?.Update(this);

        public void Execute()
        {
            if (_actions) _actions.Invoke(gameObject);
        }
    }
}
