/*
 * Inspector asset holding an attacker's default damage and attack range; the inspector keeps both
 * at zero or more, and range starts at 1.
 */
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Configs/Combat/Attacker Config", fileName = "Attacker_Object_Config")]
    public class AttackerObjectConfigSO : ScriptableObject
    {
        public float DefaultDamage => _defaultDamage;
        public float DefaultAttackRange => _defaultAttackRange;
        
        [SerializeField, Min(0)] private float _defaultDamage;
        [SerializeField, Min(0)] private float _defaultAttackRange = 1;
    }
}
