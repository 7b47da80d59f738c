/*
 * Contracts for attackers: a config, a target-hit event carrying a limb and a float, an attack
 * gate and a damage query. The player variant adds tool and aiming state, an aim gate and aim
 * controls.
 */
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Combat.Data;

namespace ElleLia.VF.Combat.Logic
{
    public interface IAttacker : ILogicManager<IObjectContainer>
    {
        AttackerObjectConfigSO Config { get; }
        event Action<TargetLimbTrigger, float> OnTargetHit;
        event BoolDelegate CanAttackDelegate;
        
        float GetDamage();
    }
    
    public interface IAttackerPlayer : IAttacker
    {
        bool IsEquippedTool { get; }
        bool IsAiming { get; }
        bool IsStartingAiming { get; }
        event BoolDelegate CanAimDelegate;
        
        void DisableAim(float p_offset = 0, bool p_silent = false);
        void ToggleAlternativeBowArms();
    }
}
