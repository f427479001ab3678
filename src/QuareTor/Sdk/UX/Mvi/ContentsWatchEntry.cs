/*
 * Watches an enumerable by keeping a copy of its items and, on each Check, comparing the live
 * sequence with that copy in order; a difference refreshes the copy and fires the listeners.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// An entry keeping track of the items inside an iterator so layout groups can keep track of their items
    /// </summary>
    public class ContentsWatchEntry : WatchEntry
    {
        public const string c_Identifier = "__iterator";
        private List<object> lastContents = new List<object>();

        public ContentsWatchEntry(IEnumerable target)
        {
            Target = target;
            FieldName = c_Identifier;
            foreach (object o in target)
            {
                lastContents.Add(o);
            }
        }

        protected override object GetValue()
        {
            return Target;
        }

        /// <summary>
        /// Walks the live sequence once, calling Equals per position; with a saved [a, b], a live
        /// [a, b, c] returns at index 2, [a, x] returns at index 1, and [a] ends with i = 1, which
        /// is not 2.
        /// </summary>
        private bool CheckChanged()
        {
            var i = 0;
            foreach (object o in (IEnumerable)Target)
            {
                if (i >= lastContents.Count)
                {
                    return true;
                }

                if (!Equals(lastContents[i], o))
                {
                    return true;
                }
                ++i;
            }

            if (i != lastContents.Count)
            {
                return true;
            }

            return false;
        }

        public override void Check()
        {
            if (!CheckChanged()) return;

            lastContents.Clear();
            foreach (object o in (IEnumerable)Target)
            {
                lastContents.Add(o);
            }

            InvokeActions(null, null);
        }
    }
}
