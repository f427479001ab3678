using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// Represents the path to a field within a view model through subfields and array indexes
    /// </summary>
    public class FieldPath : List<string>
    {
        /// <summary>
        /// A segment made only of digits is treated as an array index.
        /// </summary>
        private static Regex _intRegex = new Regex("^\\d+$");

        public FieldPath(string path)
        {
            // Both dot and bracket syntax are accepted. "A.B[2]" becomes A, B, 2. Empty pieces are
            // dropped, so "" gives an empty path.
            AddRange(path.Split('.', '[', ']').Where(s => !string.IsNullOrEmpty(s)));
        }

        public FieldPath(IEnumerable<string> path)
        {
            AddRange(path);
        }

        /// <summary>
        /// Check if the field itself is an array index
        /// </summary>
        public bool EndsInArray
        {
            get
            {
                if (!this.Any())
                {
                    return false;
                }

                return _intRegex.IsMatch(this.Last());
            }
        }

        public int IndexOfLast
        {
            get
            {
                if (!this.Any()) return -1;

                int index = -1;
                // A last segment that is not numeric gives 0, because TryParse resets its output
                // on failure, not -1.
                int.TryParse(this.Last(), out index);
                return index;
            }
        }

        /// <summary>
        /// Get the path to the 'parent' of this object, so 'A.B.C' will become 'A.B'
        /// </summary>
        /// <returns>The path to the parent</returns>
        public FieldPath Parent
        {
            // On an empty path, Count - 1 is -1 and Take returns nothing, so the parent is empty.
            get { return new FieldPath(this.Take(Count - 1)); }
        }

        public override string ToString()
        {
            // The string is rebuilt with brackets around numeric segments. A, B, 2, C becomes
            // "A.B[2].C".
            var str = new StringBuilder();
            bool first = true;
            foreach (string s in this)
            {
                bool isInt = _intRegex.IsMatch(s);
                if (!first && !isInt)
                {
                    str.Append(".");
                }

                if (isInt)
                {
                    str.Append("[");
                }
                str.Append(s);

                if (isInt)
                {
                    str.Append("]");
                }

                first = false;
            }

            return str.ToString();
        }
    }
}
