using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using QuareTor.Sdk.UX.Mvi.Bindings;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// Base of the view models that MVI bindings show. Bindings watch its fields through Watcher.
    /// A query or event name is the name of a method of the view model, called with as many of
    /// (context, source) as it takes.
    /// </summary>
    public class ViewModelBase
    {
        private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public ViewModelBase()
        {
            Watcher = new ObjectWatcher();
        }

        public ObjectWatcher Watcher { get; private set; }

        /// <summary>
        /// Returns what the query method returns; throws when there is no such method.
        /// </summary>
        public virtual object Query(string query, object context, MviBindingBase source)
        {
            return Invoke(query, context, source);
        }

        /// <summary>
        /// Runs the event method; throws when there is no such method.
        /// </summary>
        public virtual void Event(string action, object context, MviBindingBase source)
        {
            Invoke(action, context, source);
        }

        /// <summary>
        /// Writes a value the user entered to the field or property at the path, e.g. "Player.Name"
        /// or "Items[2]".
        /// </summary>
        public virtual void ChangeValue(string fieldPath, object value)
        {
            var path = new FieldPath(fieldPath);
            object target = this;

            foreach (var name in path.Parent)
            {
                target = GetMember(target, name);
            }

            SetMember(target, path.Last(), value);
        }

        private object Invoke(string name, object context, MviBindingBase source)
        {
            var method = GetType().GetMethods(MEMBER_FLAGS)
                .Where(m => m.Name == name && m.GetParameters().Length <= 2)
                .OrderByDescending(m => m.GetParameters().Length)
                .FirstOrDefault();

            if (method == null)
            {
                throw new MissingMethodException(GetType().Name, name);
            }

            var arguments = new object[] { context, source }.Take(method.GetParameters().Length).ToArray();
            return method.Invoke(this, arguments);
        }

        private static object GetMember(object target, string name)
        {
            int index;
            if (target is IList && int.TryParse(name, out index))
            {
                return ((IList)target)[index];
            }

            var field = target.GetType().GetField(name, MEMBER_FLAGS);
            if (field != null)
            {
                return field.GetValue(target);
            }

            return target.GetType().GetProperty(name, MEMBER_FLAGS).GetValue(target, null);
        }

        private static void SetMember(object target, string name, object value)
        {
            int index;
            if (target is IList && int.TryParse(name, out index))
            {
                ((IList)target)[index] = value;
                return;
            }

            var field = target.GetType().GetField(name, MEMBER_FLAGS);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }

            target.GetType().GetProperty(name, MEMBER_FLAGS).SetValue(target, value, null);
        }
    }
}
