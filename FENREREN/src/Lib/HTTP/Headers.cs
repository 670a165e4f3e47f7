/*
 * Keeps a list of values per header name, and All flattens those lists into name/value pairs.
 */
using System;
using System.Collections.Generic;

namespace FENREREN.Lib.HTTP
{
    /// <summary>
    /// Request headers; names compare without case. Add keeps earlier values of a name, Set
    /// replaces them.
    /// </summary>
    public class Headers
    {
        /// <summary>
        /// Because names compare without case, Add("Accept", x) then Add("accept", y) share one
        /// list, kept under the first spelling.
        /// </summary>
        private readonly Dictionary<string, List<string>> mValues = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, string value)
        {
            if (!mValues.ContainsKey(name))
            {
                mValues[name] = new List<string>();
            }
            mValues[name].Add(value);
        }

        public void Set(string name, string value)
        {
            // Replacing the list drops the values from earlier Add calls, and the name keeps the
            // spelling it was first stored with.
            mValues[name] = new List<string> { value };
        }

        public bool Contains(string name)
        {
            return mValues.ContainsKey(name);
        }

        /// <summary>
        /// A name with two values yields two pairs; the pairs are produced lazily, so changing the
        /// headers during iteration throws.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, string>> All()
        {
            foreach (KeyValuePair<string, List<string>> entry in mValues)
            {
                foreach (string value in entry.Value)
                {
                    yield return new KeyValuePair<string, string>(entry.Key, value);
                }
            }
        }
    }
}
