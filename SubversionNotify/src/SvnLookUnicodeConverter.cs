/*
 * Replaces runs of ?\NNN escapes with the UTF-8 text their byte values decode to, one whole run
 * per regex match.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace SubversionNotify
{
    public class SvnLookUnicodeConverter
    {
        /// <summary>
        /// Matches consecutive escapes as one run so multibyte characters decode together, e.g.
        /// ?\195?\169 becomes é.
        /// </summary>
        private static readonly Regex _regex = new Regex("(\\?\\\\([0-9][0-9][0-9]))+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static string RegexReplaceEvaluator(Match m)
        {
            var separators = new[] { '?', '\\' };

            var strings = m.Value.Split(separators);

            //create a List
            var bytes = new List<byte>(500); 

            foreach (string part in strings)
            {
                // Splitting on both separators leaves empty strings; only digit groups become
                // bytes.
                if (part != "")
                {
                    //Convert To Byte...
                    byte b = System.Convert.ToByte(part);

                    //Add the byte to the List ..
                    bytes.Add(b);
                }
            }

            string ret = "";

            if (bytes.Count != 0)
            {
                ret = Encoding.UTF8.GetString(bytes.ToArray());
            }

            //Return the decoded value
            return ret;
        }

        public static string Convert(string unicode)
        {
            return _regex.Replace(unicode, RegexReplaceEvaluator);
        }
    }
}
