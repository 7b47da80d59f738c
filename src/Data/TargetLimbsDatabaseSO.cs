/*
 * Database asset of limb definitions; field: SerializeField makes Unity serialize the property's
 * backing field, so the array is edited in the inspector.
 */
using ElleLia.Core.Architecture.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Databases/Combat/Target Limbs Database")]
    public class TargetLimbsDatabaseSO : DatabaseSO<TargetLimbDefinitionSO> 
    {
        [field: SerializeField] public override TargetLimbDefinitionSO[] Elements { get; set; }
    }
}
