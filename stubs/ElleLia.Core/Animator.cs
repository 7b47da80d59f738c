// Replacement of the maker's framework (ElleLia.Core.Animator): animation assets and a per-object animation player with a queue, tasks and events on the frame clock.
using System;
using System.Collections.Generic;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using GameCreator.Runtime.Characters;
using UnityEngine;

namespace ElleLia.Core.Animator.Data
{
    public class AnimationDataSO : DatabaseElementSO
    {
        [SerializeField] private float _length = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private AnimationEventEntry[] _events;

        internal float Length => _length; // seconds
        internal bool Loop => _loop; // a looping animation never ends by itself
        internal AnimationEventEntry[] Events => _events ?? Array.Empty<AnimationEventEntry>();
    }

    public class AnimationActionSO : AnimationDataSO
    {
    }

    /// <summary>An animation event published when the animation reaches its normalized time.</summary>
    [Serializable]
    public class AnimationEventEntry
    {
        public AnimationEventDefinitionSO Definition;
        public float NormalizedTime;
    }

    public class AnimationEventDefinitionSO : ScriptableObject
    {
        [SerializeField] private string _name;

        /// <summary>The serialized name, or the asset name when it is empty.</summary>
        public string Name => string.IsNullOrEmpty(_name) ? name : _name;
    }

    public class AnimationPlayConfiguration
    {
        public ConfigGesture Config { get; set; }
        public PlayMode PlayMode { get; set; }
        public bool ClearQueue { get; set; }
        public bool Silent { get; set; }
    }

    public enum PlayMode { AlwaysRestart, IgnoreIfPlaying }
}

namespace ElleLia.Core.Animator.Logic
{
    public interface IAnimatorEvents
    {
        event Action<string> OnAnimationEvent;
    }

    public interface IAnimatorObjectManager
    {
        UnityEngine.Animator Animator { get; }
        IAnimatorEvents Events { get; }
        AnimationDataSO CurrentAnimation { get; }
        event Action<string> OnAnimationStarted;
        event Action<string> OnAnimationEnded;
        AnimationTask Play(AnimationDataSO p_animation, AnimationPlayConfiguration p_configuration = null);
        void ExitSet(object p_set);
        void Clear();
        void Stop();
    }

    /// <summary>One play request: callbacks registered after the fact run at once.</summary>
    public class AnimationTask
    {
        private Action _started;
        private Action _ended;

        internal AnimationDataSO Animation { get; }
        internal AnimationPlayConfiguration Configuration { get; }
        internal float Time { get; set; }
        internal bool HasStarted { get; private set; }
        internal bool HasEnded { get; private set; }

        /// <summary>While playing, the task gives way (ends) as soon as another animation is played instead of holding it in the queue.</summary>
        public bool ForceDequeue { get; set; }

        internal AnimationTask(AnimationDataSO p_animation, AnimationPlayConfiguration p_configuration)
        {
            Animation = p_animation;
            Configuration = p_configuration;
        }

        public AnimationTask Started(Action p_callback) => Register(HasStarted, ref _started, p_callback);

        public AnimationTask Ended(Action p_callback) => Register(HasEnded, ref _ended, p_callback);

        private AnimationTask Register(bool p_done, ref Action p_callbacks, Action p_callback)
        {
            if (p_done)
                p_callback?.Invoke();
            else
                p_callbacks += p_callback;
            return this;
        }

        internal void RaiseStarted()
        {
            HasStarted = true;
            Raise(ref _started);
        }

        internal void RaiseEnded()
        {
            HasEnded = true;
            Raise(ref _ended);
        }

        private static void Raise(ref Action p_callbacks)
        {
            Action callbacks = p_callbacks;
            p_callbacks = null;
            callbacks?.Invoke();
        }
    }

    internal sealed class AnimatorEvents : IAnimatorEvents
    {
        public event Action<string> OnAnimationEvent;

        internal void Publish(string p_name) => OnAnimationEvent?.Invoke(p_name);
    }

    public class AnimatorObjectManager : LogicManager<IObjectContainer>, IAnimatorObjectManager, ILogicManager<IObjectContainer>
    {
        private readonly AnimatorEvents _events = new AnimatorEvents();
        private readonly List<AnimationTask> _queue = new List<AnimationTask>();
        private AnimationTask _current;
        /// <summary>Seconds of slack for frame-time rounding (5 frames of 0.02 s end a 0.1 s animation).</summary>
        private const float Epsilon = 1e-4f;

        public UnityEngine.Animator Animator { get; }
        public IAnimatorEvents Events => _events;
        public AnimationDataSO CurrentAnimation => _current?.Animation;
        public event Action<string> OnAnimationStarted;
        public event Action<string> OnAnimationEnded;

        public AnimatorObjectManager(IObjectContainer p_container, UnityEngine.Animator p_animator) : base(p_container)
        {
            Animator = p_animator;
        }

        /// <summary>
        /// Starts the animation now when nothing plays (or ClearQueue, or the current one restarts, loops or is
        /// ForceDequeue), else queues it; null when IgnoreIfPlaying finds it playing or queued.
        /// </summary>
        public AnimationTask Play(AnimationDataSO p_animation, AnimationPlayConfiguration p_configuration = null)
        {
            if (p_animation == null)
                throw new ArgumentNullException(nameof(p_animation), $"Play without an animation on {Container}.");
            AnimationPlayConfiguration configuration = p_configuration ?? new AnimationPlayConfiguration();
            if (configuration.PlayMode == PlayMode.IgnoreIfPlaying
                && (_current?.Animation == p_animation || _queue.Exists(p_task => p_task.Animation == p_animation)))
                return null;

            var task = new AnimationTask(p_animation, configuration);
            if (configuration.ClearQueue)
            {
                _queue.Clear();
                EndCurrent();
            }
            else if (_current != null && (_current.Animation.Loop || _current.ForceDequeue
                || (_current.Animation == p_animation && configuration.PlayMode == PlayMode.AlwaysRestart)))
            {
                EndCurrent();
            }

            if (_current == null)
                Begin(task);
            else
                _queue.Add(task);
            return task;
        }

        /// <summary>Leaves the current animation set: the queue is dropped, the current one keeps playing.</summary>
        public void ExitSet(object p_set) => _queue.Clear();

        public void Clear() => _queue.Clear();

        /// <summary>Ends the current animation; the next queued one starts.</summary>
        public void Stop()
        {
            EndCurrent();
            BeginNext();
        }

        public void TickElement()
        {
            if (_current == null || (Animator && (!Animator.enabled || Animator.IsPlaybackStopped)))
                return;
            AnimationTask task = _current;
            float from = task.Time;
            float to = from + UnityEngine.Time.deltaTime;
            if (to <= from)
                return;
            task.Time = to;
            UpdateNormalizedTime();
            PublishEvents(task, from, to + Epsilon);
            if (_current != task || task.Animation.Loop || to < task.Animation.Length - Epsilon)
                return;
            EndCurrent();
            BeginNext();
        }

        private void PublishEvents(AnimationTask p_task, float p_from, float p_to)
        {
            AnimationDataSO animation = p_task.Animation;
            float length = animation.Length;
            var due = new List<(float Time, string Name)>();
            foreach (AnimationEventEntry entry in animation.Events)
            {
                if (entry?.Definition == null)
                    continue;
                float at = Mathf.Clamp01(entry.NormalizedTime) * length;
                // Times in (from, to]; an event at 0 is due on the first tick.
                bool first = p_from <= 0f;
                if (!animation.Loop || length <= 0f)
                {
                    if ((at > p_from || (first && at <= 0f)) && at <= p_to)
                        due.Add((at, entry.Definition.Name));
                    continue;
                }
                for (float cycle = Mathf.Max(0f, (float)Math.Floor(p_from / length)) * length; cycle + at <= p_to; cycle += length)
                {
                    if (cycle + at > p_from || (first && cycle + at <= 0f))
                        due.Add((cycle + at, entry.Definition.Name));
                }
            }
            due.Sort((p_a, p_b) => p_a.Time.CompareTo(p_b.Time));
            foreach ((float _, string name) in due)
            {
                if (_current != p_task)
                    return;
                _events.Publish(name);
            }
        }

        private void Begin(AnimationTask p_task)
        {
            _current = p_task;
            p_task.Time = 0f;
            UpdateNormalizedTime();
            p_task.RaiseStarted();
            if (!p_task.Configuration.Silent)
                OnAnimationStarted?.Invoke(p_task.Animation.ElementName);
        }

        private void BeginNext()
        {
            if (_current != null || _queue.Count == 0)
                return;
            AnimationTask next = _queue[0];
            _queue.RemoveAt(0);
            Begin(next);
        }

        private void EndCurrent()
        {
            AnimationTask task = _current;
            if (task == null)
                return;
            _current = null;
            task.RaiseEnded();
            if (!task.Configuration.Silent)
                OnAnimationEnded?.Invoke(task.Animation.ElementName);
        }

        private void UpdateNormalizedTime()
        {
            if (!Animator || _current == null)
                return;
            float length = _current.Animation.Length;
            float normalized = length <= 0f ? 1f : _current.Time / length;
            Animator.NormalizedTime = _current.Animation.Loop ? normalized - (float)Math.Floor(normalized) : Mathf.Min(1f, normalized);
        }
    }
}
