/*
 * Creates an attacker manager for this container only when the GameObject is tagged Player,
 * passing the container and the serialized attacker config.
 */
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Combat.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    public class AttackerObjectInstaller : ObjectContainerInstaller
    {
        [SerializeField] private AttackerObjectConfigSO _config;

        public override void Install()
        {
            if (gameObject.CompareTag("Player"))
                new AttackerPlayerManager(Container, _config);
        }
    }
}
