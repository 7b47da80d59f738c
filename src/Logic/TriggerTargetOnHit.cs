/*
 * Visual scripting event that executes its trigger after the linked object's target is hit. OnHit
 * is subscribed at enable time, or once the installer's container is installed. The handler only
 * sets a flag, which the next OnUpdate consumes.
 */
using System;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Combat.Data;
using GameCreator.Runtime.VisualScripting;
using UnityEngine;
using Event = GameCreator.Runtime.VisualScripting.Event;

namespace ElleLia.VF.Combat.Logic
{
    [Serializable]
    public class TriggerTargetOnHit : Event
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
            _objectInstaller.ObjectContainer.GetElement<ITarget>().OnHit += TargetHitHandler;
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

        /// <summary>
        /// The hit arguments are ignored, and several hits before one update still execute the
        /// trigger only once.
        /// </summary>
        private void TargetHitHandler(ITarget p_target, HitArgs p_hitArgs)
        {
            _shouldTrigger = true;
        }
    }
}
