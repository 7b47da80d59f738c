/*
 * Prepares a target's limb colliders and builds the target's manager when installed. Install first
 * gathers every TargetLimbTrigger below this object, including inactive ones, puts each on the
 * TargetLimb layer and makes its collider a trigger, adding a capsule collider where none exists.
 * It then creates a TargetPlayerManager for objects tagged "Player" and a TargetObjectManager for
 * all others, each given the gathered limbs.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.VF.Combat.Data;
using GameCreator.Runtime.VisualScripting;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    [RequireComponent(typeof(StatisticsObjectInstaller))]
    public class TargetObjectInstaller : ObjectContainerInstaller
    {
        [SerializeField]
        private TargetObjectConfigSO _config;
        [SerializeField]
        private ResetStatisticsConfigSO _resetStatisticsConfig;
        [SerializeField]
        private TargetLimbTrigger[] _limbTriggers;
        [SerializeField]
        private bool _killAtStart;
        [SerializeField]
        private Transform _deathCameraPos;
        [SerializeField]
        private Actions _onHitActions;
        [SerializeField]
        private Actions _onDieActions;

        /// <summary>
        /// Chooses the manager type from the GameObject tag.
        /// </summary>
        private bool _isPlayer => gameObject.CompareTag("Player");

        public override void Install()
        {
            // Limbs are gathered and set up before either manager is created, so both receive the
            // prepared array.
            Init();
            if (!_isPlayer)
                new TargetObjectManager(Container, _config, _limbTriggers, _killAtStart, _onHitActions, _onDieActions);
            else
                new TargetPlayerManager(Container, (PlayerTargetConfigSO)_config, _limbTriggers, _deathCameraPos);
        }

        private void Init()
        {
            GetLimbTriggersInChildren();
            SetLimbsLayers();
        }

        private void GetLimbTriggersInChildren()
        {
            // Replaces whatever array was assigned in the Inspector with the triggers found at
            // install time.
            _limbTriggers = this.GetComponentsInChildren<TargetLimbTrigger>(true);
        }

        public void SetLimbsLayers()
        {
            // A null or empty array leaves nothing to prepare.
            if (_limbTriggers == null || _limbTriggers.Length <= 0)
                return;

            for (int i = 0; i < _limbTriggers.Length; i++)
            {
                _limbTriggers[i].gameObject.layer = (int)LayerId.TargetLimb;

                var limbCollider = _limbTriggers[i].GetComponent<Collider>();
                if (limbCollider == null)
                {
                    limbCollider = _limbTriggers[i].gameObject.AddComponent<CapsuleCollider>();
                    Debug.Log("Adding Capsule Collider to a Limb for " + name);

                }
                limbCollider.isTrigger = true;
            }
        }
    }
}
