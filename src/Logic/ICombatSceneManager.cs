/*
 * Scene-level manager contract that only exposes the shared combat config asset.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Combat.Data;

namespace ElleLia.VF.Combat.Logic
{
    public interface ICombatSceneManager : ILogicManager<ISceneContainer>
    {
        CombatSceneConfigSO Config { get; }
    }
}
