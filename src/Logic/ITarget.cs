/*
 * Contract for hittable objects: events before and after a hit, on death and when the death
 * animation ends, plus limb triggers and both plain and limb hits.
 */
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Combat.Data;

namespace ElleLia.VF.Combat.Logic
{
    public interface ITarget : ILogicManager<IObjectContainer>
    {
        event Action<ITarget, HitArgs> OnBeforeHit;
        event Action<ITarget, HitArgs> OnHit;
        event Action OnDeath;
        event Action OnDeathAnimEnded;
        TargetObjectConfigSO Config { get; }
        TargetLimbTrigger[] Limbs { get; }
        bool IsDead { get; }
        bool HasMaxHP { get; }

        void Hit(HitArgs p_args, bool p_withSFX = true);
        void LimbHit(LimbHitArgs p_args);
    }
}
