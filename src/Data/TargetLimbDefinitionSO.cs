/*
 * Limb definition asset holding a float modifier and a display name built from the asset name.
 */
using ElleLia.Core.Architecture.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Definitions/Combat/Target Limb Definition")]
    public class TargetLimbDefinitionSO : DatabaseElementSO
    {
        /// <summary>
        /// Example: "Head_Definition" first becomes "Head Definition", then "Head " with its
        /// trailing space kept.
        /// </summary>
        public override string ElementName => name.Replace("_", " ").Replace("Definition", "");
        public float Modifier => _modifier;
        
        [SerializeField] private float _modifier;
    }
}
