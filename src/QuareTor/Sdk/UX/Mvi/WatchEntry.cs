using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// Watches one field or property of a target object, or one item when the target is a list and
    /// the field name is an index. Check compares the value with the last one seen and tells every
    /// listener when it differs.
    /// </summary>
    public class WatchEntry
    {
        private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly List<IValueChangeHandler> _listeners = new List<IValueChangeHandler>();
        private object _lastValue;

        protected WatchEntry()
        {
        }

        public WatchEntry(object target, string fieldName)
        {
            Target = target;
            FieldName = fieldName;
            _lastValue = GetValue();
        }

        public object Target { get; protected set; }

        public string FieldName { get; protected set; }

        public int ListenerCount
        {
            get { return _listeners.Count; }
        }

        /// <summary>
        /// The value as it is now.
        /// </summary>
        public object CurrentValue
        {
            get { return GetValue(); }
        }

        public void AddListener(IValueChangeHandler handler)
        {
            if (!_listeners.Contains(handler))
            {
                _listeners.Add(handler);
            }
        }

        public void RemoveListener(IValueChangeHandler handler)
        {
            _listeners.Remove(handler);
        }

        public virtual void Check()
        {
            var value = GetValue();
            if (Equals(value, _lastValue))
            {
                return;
            }

            var oldValue = _lastValue;
            _lastValue = value;
            InvokeActions(oldValue, value);
        }

        /// <summary>
        /// Null when the target has no such member or the index is out of range.
        /// </summary>
        protected virtual object GetValue()
        {
            int index;
            var list = Target as IList;
            if (list != null && int.TryParse(FieldName, out index))
            {
                return index >= 0 && index < list.Count ? list[index] : null;
            }

            for (var type = Target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(FieldName, MEMBER_FLAGS | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(Target);
                }

                var property = type.GetProperty(FieldName, MEMBER_FLAGS | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property.GetValue(Target, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Listeners are called from a copy, so they may unwatch while being told.
        /// </summary>
        protected void InvokeActions(object oldValue, object newValue)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener.ChangeValue(oldValue, newValue);
            }
        }
    }
}
