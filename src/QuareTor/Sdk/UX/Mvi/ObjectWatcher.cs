/*
 * Polls watched values instead of being told about changes: each (field name, target) pair gets
 * one WatchEntry, and enumerables get a ContentsWatchEntry under the reserved iterator name. Watch
 * and WatchContents register a handler on the shared entry and return its current value; Unwatch
 * and UnwatchContents drop the handler and discard the entry once it has none. Nothing here polls
 * by itself, so a caller must invoke Check, which checks every entry and then runs each registered
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// A utility class which watches thigns on an object with a pull model
    /// </summary>
    public class ObjectWatcher
    {
        /// <summary>
        /// Keyed by field name first and target second, so one target can have several watched
        /// fields; AllItems gives the flat set Check walks.
        /// </summary>
        private TwoLevelDictionary<string, object, WatchEntry> _entries = new TwoLevelDictionary<string, object, WatchEntry>();
        private HashSet<Action> _callbacks = new HashSet<Action>();

        private WatchEntry GetWatchEntry(object target, string fieldName, bool create = true)
        {
            if (fieldName == null)
            {
                // Dictionary keys cannot be null, so a null field name is stored under a fixed
                // text key instead.
                fieldName = "(null)";
            }
            // Get returns null when either key is missing, which is what triggers creation here.
            var wf = _entries.Get(fieldName, target);
            if (wf == null && create)
            {
                wf = new WatchEntry(target, fieldName);
                _entries.Add(fieldName, target, wf);
            }

            return wf;
        }

        private ContentsWatchEntry GetContentsWatchEntry(object target, string fieldName, bool create = true)
        {
            // The fieldName argument is overwritten, so every contents entry for a target shares
            // the one iterator key.
            fieldName = ContentsWatchEntry.c_Identifier;
            var wf = _entries.Get(fieldName, target);
            if (wf == null && create)
            {
                wf = new ContentsWatchEntry((System.Collections.IEnumerable)target);
                _entries.Add(fieldName, target, wf);
            }

            return (ContentsWatchEntry)wf;
        }

        public object WatchContents(System.Collections.IEnumerable target, IValueChangeHandler handler)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var wf = GetContentsWatchEntry(target, ContentsWatchEntry.c_Identifier);
            wf.AddListener(handler);
            return wf.CurrentValue;
        }

        private void RemoveEntry(WatchEntry we)
        {
            _entries.Remove(we.FieldName, we.Target);
        }

        public void UnwatchContents(System.Collections.IEnumerable target, IValueChangeHandler handler)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var wf = GetContentsWatchEntry(target, ContentsWatchEntry.c_Identifier, true);
            wf.RemoveListener(handler);
            if (wf.ListenerCount == 0)
            {
                RemoveEntry(wf);
            }
        }

        public object Watch(object target, string fieldName, IValueChangeHandler handler)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var wf = GetWatchEntry(target, fieldName);
            wf.AddListener(handler);
            return wf.CurrentValue;
        }

        public void Unwatch(object target, string fieldName, IValueChangeHandler handler)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // create is false so that unwatching something never watched does not add an entry.
            var wf = GetWatchEntry(target, fieldName, false);
            if (wf == null) return;

            wf.RemoveListener(handler);
            if (wf.ListenerCount == 0)
            {
                RemoveEntry(wf);
            }
        }

        public void AddCheckCallback(Action callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (!_callbacks.Contains(callback))
            {
                _callbacks.Add(callback);
            }
        }

        public void RemoveCheckCallback(Action callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (_callbacks.Contains(callback))
            {
                _callbacks.Remove(callback);
            }
        }

        /// <summary>
        /// Checks all objects in the watch list
        /// </summary>
        public void Check()
        {
            // Entries and callbacks are copied before the loops because a listener or callback may
            // watch or unwatch during the check, and changing a collection while enumerating it
            // throws.
            var a = new List<WatchEntry>(_entries.AllItems);
            foreach (var wf in a)
            {
                wf.Check();
            }

            // Callbacks run only after every entry has been checked, in the HashSet's unspecified
            // order.
            var cb = new List<Action>(_callbacks);
            foreach (var c in cb)
            {
                c();
            }
        }

        /// <summary>
        /// Number of unique watchable objects
        /// </summary>
        public int WatchCount => _entries.AllItems.Count;

        /// <summary>
        /// Numbe rof all watch listeners combined
        /// </summary>
        public int WatcherCallbackCount => _entries.AllItems.Sum(f => f.ListenerCount);

        /// <summary>
        /// Numbe rof all check callbacks combined
        /// </summary>
        public int CheckCallbackCount => _callbacks.Count;
    }
}
