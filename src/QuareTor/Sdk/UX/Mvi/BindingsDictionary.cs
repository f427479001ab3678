using System;
using System.Collections.Generic;
using QuareTor.Sdk.UX.Mvi.Bindings;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// A collection of MVI binding objects - for one path, there can be multiple binding objects: several
    /// text fields bound to the same field, which are all updated when it changes.
    /// </summary>
    public class BindingsDictionary : Dictionary<string, List<MviBindingBase>>
    {
        /// <summary>
        /// Add an item to the collection
        /// </summary>
        /// <param name="path">Path of the item, multiple binding objects can be added to a single path</param>
        /// <param name="binding">The binding object to add</param>
        public void Add(string path, MviBindingBase binding)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (binding == null) throw new ArgumentNullException("binding");

            // Adding the same binding to a path twice is ignored. A null path or binding throws.
            if (!ContainsKey(path))
            {
                this[path] = new List<MviBindingBase>();
            }

            if (!this[path].Contains(binding))
            {
                this[path].Add(binding);
            }
        }

        /// <summary>
        /// Remove all bindings to a given binding object
        /// </summary>
        /// <param name="binding">Binding object to remove</param>
        public void RemoveAll(MviBindingBase binding)
        {
            // Empty lists stay under their keys after a removal.
            foreach (List<MviBindingBase> bindings in Values)
            {
                bindings.RemoveAll(p => p == binding);
            }
        }
    }
}
