// Replacement of the maker's framework (ElleLia.Core.Statistics): statistic definitions, values with modifiers, exhaustible values with regeneration.
using System;
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Statistics.Data;
using UnityEngine;

namespace ElleLia.Core.Statistics.Data
{
    public class StatisticDefinitionSO : ScriptableObject
    {
        [SerializeField] private uint _id;
        [SerializeField] private float _baseValue;

        public UintID StatisticID => new UintID(_id);
        internal float BaseValue => _baseValue;
    }

    public class ExhaustibleStatisticDefinitionSO : StatisticDefinitionSO
    {
        [SerializeField] private float _maxValue = 100f;
        [SerializeField] private float _initialValue = 100f;
        [SerializeField] private float _regenerationPerSecond;

        internal float MaxValue => _maxValue;
        internal float InitialValue => _initialValue;
        internal float RegenerationPerSecond => _regenerationPerSecond;
    }
}

namespace ElleLia.Core.Statistics.Logic
{
    public interface IStatistic
    {
        float GetValue(bool p_withModifiers = true, bool p_clamped = true);
        void RemoveAllModifiers();
    }

    public interface IExhaustibleStatistic : IStatistic
    {
        event Action OnValueUpdate;
        float MaxValue { get; }
        float InitialValue { get; }
        bool IsFull { get; }
        bool IsEmpty { get; }
        void SetValue(float p_value);
        void RemoveValue(float p_value);
        void SetRegenerationMode(RegenerationMode p_mode);
    }

    /// <summary>Regenerate: by the definition's rate per second; Set: changes only when set.</summary>
    public enum RegenerationMode { Regenerate, Set }

    public interface IStatisticsObjectManager
    {
        StatisticsConfigSO Config { get; }
        IStatistic GetStatistic(UintID p_id, bool p_required = true);
        IExhaustibleStatistic GetExhaustibleStatistic(UintID p_id, bool p_required = true);
        void TogglePause(bool p_pause);
    }

    public class StatisticsConfigSO : ScriptableObject
    {
        [field: SerializeField] public StatisticDefinitionSO[] StatisticsData { get; private set; }
        [field: SerializeField] public ExhaustibleStatisticDefinitionSO[] ExhaustibleStatisticsData { get; private set; }
    }

    /// <summary>A plain statistic: base value plus additive modifiers.</summary>
    public class Statistic : IStatistic
    {
        private readonly List<float> _modifiers = new List<float>();
        protected float _value;

        public Statistic(StatisticDefinitionSO p_definition)
        {
            _value = p_definition.BaseValue;
        }

        /// <summary>Value, plus the modifiers when asked; clamped means not below zero.</summary>
        public float GetValue(bool p_withModifiers = true, bool p_clamped = true)
        {
            float value = _value;
            if (p_withModifiers)
            {
                foreach (float modifier in _modifiers)
                    value += modifier;
            }
            return p_clamped ? Mathf.Max(0f, value) : value;
        }

        /// <summary>Host-facing: adds an additive modifier.</summary>
        public void AddModifier(float p_modifier) => _modifiers.Add(p_modifier);

        public void RemoveAllModifiers() => _modifiers.Clear();
    }

    /// <summary>A statistic whose value lies between 0 and its max and may regenerate.</summary>
    public class ExhaustibleStatistic : Statistic, IExhaustibleStatistic
    {
        private readonly float _regenerationPerSecond;
        private RegenerationMode _mode = RegenerationMode.Regenerate;

        public event Action OnValueUpdate;
        public float MaxValue { get; }
        public float InitialValue { get; }
        public bool IsFull => _value >= MaxValue;
        public bool IsEmpty => _value <= 0f;

        public ExhaustibleStatistic(ExhaustibleStatisticDefinitionSO p_definition) : base(p_definition)
        {
            MaxValue = p_definition.MaxValue;
            InitialValue = Mathf.Clamp(p_definition.InitialValue, 0f, MaxValue);
            _regenerationPerSecond = p_definition.RegenerationPerSecond;
            _value = InitialValue;
        }

        /// <summary>Sets the value within 0..max; OnValueUpdate is raised at once when it changes.</summary>
        public void SetValue(float p_value)
        {
            float value = Mathf.Clamp(p_value, 0f, MaxValue);
            if (value == _value)
                return;
            _value = value;
            OnValueUpdate?.Invoke();
        }

        public void RemoveValue(float p_value) => SetValue(_value - p_value);

        public void SetRegenerationMode(RegenerationMode p_mode) => _mode = p_mode;

        internal void Regenerate(float p_deltaTime)
        {
            if (_mode == RegenerationMode.Regenerate && _regenerationPerSecond != 0f)
                SetValue(_value + _regenerationPerSecond * p_deltaTime);
        }
    }

    public class StatisticsObjectManager : LogicManager<IObjectContainer>, IStatisticsObjectManager, ILogicManager<IObjectContainer>
    {
        private readonly Dictionary<UintID, Statistic> _statistics = new Dictionary<UintID, Statistic>();
        private readonly List<ExhaustibleStatistic> _exhaustibles = new List<ExhaustibleStatistic>();
        private bool _paused;

        public StatisticsConfigSO Config { get; }

        public StatisticsObjectManager(IObjectContainer p_container, StatisticsConfigSO p_config) : base(p_container)
        {
            Config = p_config;
            if (p_config == null)
                return;
            foreach (StatisticDefinitionSO definition in p_config.StatisticsData ?? Array.Empty<StatisticDefinitionSO>())
                Add(definition);
            foreach (ExhaustibleStatisticDefinitionSO definition in p_config.ExhaustibleStatisticsData ?? Array.Empty<ExhaustibleStatisticDefinitionSO>())
                Add(definition);
        }

        private void Add(StatisticDefinitionSO p_definition)
        {
            if (p_definition == null || _statistics.ContainsKey(p_definition.StatisticID))
                return;
            if (p_definition is ExhaustibleStatisticDefinitionSO exhaustibleDefinition)
            {
                var exhaustible = new ExhaustibleStatistic(exhaustibleDefinition);
                _exhaustibles.Add(exhaustible);
                _statistics.Add(p_definition.StatisticID, exhaustible);
            }
            else
            {
                _statistics.Add(p_definition.StatisticID, new Statistic(p_definition));
            }
        }

        public IStatistic GetStatistic(UintID p_id, bool p_required = true)
        {
            if (_statistics.TryGetValue(p_id, out Statistic statistic))
                return statistic;
            if (p_required)
                throw new InvalidOperationException($"Required statistic {p_id} is missing from {Container}.");
            return null;
        }

        public IExhaustibleStatistic GetExhaustibleStatistic(UintID p_id, bool p_required = true)
        {
            if (_statistics.TryGetValue(p_id, out Statistic statistic) && statistic is ExhaustibleStatistic exhaustible)
                return exhaustible;
            if (p_required)
                throw new InvalidOperationException($"Required exhaustible statistic {p_id} is missing from {Container}.");
            return null;
        }

        public void TogglePause(bool p_pause) => _paused = p_pause;

        public void TickElement()
        {
            if (_paused)
                return;
            foreach (ExhaustibleStatistic exhaustible in _exhaustibles)
                exhaustible.Regenerate(Time.deltaTime);
        }
    }

    public class StatisticsObjectInstaller : ObjectContainerInstaller
    {
        [SerializeField] private StatisticsConfigSO _config;

        public override void Install()
        {
            new StatisticsObjectManager(Container, _config);
        }
    }
}
