/*
 * Inspector asset listing exhaustible statistics, each paired with a value and an initial-value
 * flag; the entries are read-only outside the inspector.
 */
using System.Collections.Generic;
using ElleLia.Core.Statistics.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    [CreateAssetMenu(menuName = "Configs/Reset Statistics Config")]
    public class ResetStatisticsConfigSO : ScriptableObject
    {
        /// <summary>
        /// A public field that starts as an empty list, so it is never null unless code assigns
        /// null.
        /// </summary>
        public List<ResetStatisticReference> ResetStatistics = new();
    }
    
    [System.Serializable]
    public class ResetStatisticReference
    {
        public ExhaustibleStatisticDefinitionSO StatisticData => _statisticData;
        public bool SetInitialValue => _setInitialValue;
        public float Value => _value;
        
        [SerializeField] private ExhaustibleStatisticDefinitionSO _statisticData;
        [SerializeField] private bool _setInitialValue;
        [SerializeField] private float _value;
    }
}
