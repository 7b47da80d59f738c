/*
 * Per-target inspector settings: whether to switch to small interaction after death, whether and
 * at what scale to spawn blood effects, and the Wwise switch for the character type.
 */
using AK.Wwise;
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Configs/Combat/Target Config", fileName = "Target_Object_Config")]
    public class TargetObjectConfigSO : ScriptableObject
    {
        public bool ChangeToSmallInteractionAfterDeath => _changeToSmallInteractionAfterDeath;
        public bool SpawnBloodFx => _spawnBloodFx;
        public float BloodFxScaleMul => _bloodFxScaleMul;
        public Switch CharacterTypeSwitch => _characterTypeSwitch;

        [SerializeField] private bool _changeToSmallInteractionAfterDeath;
        
        [SerializeField] private bool _spawnBloodFx = true;
        /// <summary>
        /// The inspector limits this to 0.01–2, so the multiplier never reaches zero.
        /// </summary>
        [SerializeField, Range(0.01f, 2)] private float _bloodFxScaleMul = 0.5f;
        [SerializeField] private Switch _characterTypeSwitch;
    }
}
