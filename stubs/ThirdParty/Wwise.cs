// Stand-in for the Wwise Unity integration (AK.Wwise): no sound engine; per game object it keeps which events
// were posted and are still playing, and which switch of each group is set, so a run can read what would sound.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public class Event
    {
        public string Name;

        private static readonly Dictionary<GameObject, List<Event>> _playing = new();
        private static uint _lastPlayingId;

        public uint Post(GameObject p_gameObject)
        {
            PlayingOn(p_gameObject).Add(this);
            return ++_lastPlayingId;
        }

        public void Stop(GameObject p_gameObject) => PlayingOn(p_gameObject).RemoveAll(p_event => p_event == this);

        /// <summary>
        /// Events posted on the object and not stopped, in posting order (one entry a post).
        /// </summary>
        public static List<Event> PlayingOn(GameObject p_gameObject)
        {
            if (!_playing.TryGetValue(p_gameObject, out var events))
                _playing[p_gameObject] = events = new List<Event>();
            return events;
        }
    }

    [Serializable]
    public class Switch
    {
        public string Group;
        public string Name;

        private static readonly Dictionary<(GameObject, string), Switch> _set = new();

        public void SetValue(GameObject p_gameObject) => _set[(p_gameObject, Group)] = this;

        public static Switch GetValue(GameObject p_gameObject, string p_group) =>
            _set.TryGetValue((p_gameObject, p_group), out var value) ? value : null;
    }
}
