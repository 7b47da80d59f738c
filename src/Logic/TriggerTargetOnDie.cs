/*
 * Visual scripting event that runs its trigger after the linked object's target dies. It
 * subscribes to OnDeath at once if the installer is ready, or otherwise when its container is
 * installed. The death handler only raises a flag, and the next OnUpdate clears it and executes
 * the trigger.
 */
using System;
using ElleLia.Core.Architecture.Logic;
using GameCreator.Runtime.VisualScripting;
using UnityEngine;
using Event = GameCreator.Runtime.VisualScripting.Event;

namespace ElleLia.VF.Combat.Logic
{
    [Serializable] 
    public class TriggerTargetOnDie : Event
    {
        [SerializeField] private ObjectInstaller _objectInstaller;
        
        private bool _shouldTrigger;
        
        protected override void OnEnable(Trigger p_trigger)
        {
            base.OnEnable(p_trigger);
            if (_objectInstaller.Initialized)
            {
                Initialize(_objectInstaller);
            }
            else
            {
                _objectInstaller.OnContainerInstalled += Initialize;
            }
        }

        private void Initialize(ObjectInstaller p_installer)
        {
            // Each call adds a handler that is never removed; since every handler sets the same
            // flag, the trigger still executes once per update.
            _objectInstaller.ObjectContainer.GetElement<ITarget>().OnDeath += () => { _shouldTrigger = true; };
        }

        protected override void OnUpdate(Trigger p_trigger)
        {
            base.OnUpdate(p_trigger);
            if (_shouldTrigger)
            {
                _shouldTrigger = false;
                p_trigger.Execute();
            }
        }
    }
}
