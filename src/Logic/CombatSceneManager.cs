/*
 * Zenject setup for the combat scene: the installer asset registers one shared CombatSceneManager
 * under ICombatSceneManager and passes its config asset as the extra constructor argument.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Combat.Data;
using UnityEngine;
using Zenject;

namespace ElleLia.VF.Combat.Logic
{
    [CreateAssetMenu(menuName = "Installers/Combat/Combat Scene Installer", fileName = "Combat_Scene_Installer")]
    public class CombatSceneInstallerSO : ScriptableObjectInstaller
    {
        [SerializeField] private CombatSceneConfigSO _config;
        
        public override void InstallBindings()
        {
            // NonLazy builds the instance when the bindings are installed rather than on the first
            // request.
            Container.Bind<ICombatSceneManager>().To<CombatSceneManager>().AsSingle().WithArguments(_config).NonLazy();
        }
    }
    
    internal class CombatSceneManager : LogicManager<ISceneContainer>, ICombatSceneManager
    {
        public CombatSceneConfigSO Config { get; }

        public CombatSceneManager(ISceneContainer p_container, CombatSceneConfigSO p_config) : base(p_container)
        {
            this.Config = p_config;
        }
    }
}
