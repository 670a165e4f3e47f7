using System;
using System.Collections.Specialized;

namespace FENREREN.Lib.HttpUtility
{
    /// <summary>
    /// URL query helpers.
    /// </summary>
    public static class HttpUtility
    {
        /// <summary>
        /// Splits "a=1&amp;b=x%20y" into its decoded names and values ('+' reads as a space). A
        /// pair without '=' gives a null name.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            NameValueCollection result = new NameValueCollection();
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals < 0)
                {
                    result.Add(null, Decode(pair));
                }
                else
                {
                    result.Add(Decode(pair.Substring(0, equals)), Decode(pair.Substring(equals + 1)));
                }
            }
            return result;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
