using System;
using System.Collections.Generic;
using System.Text;

namespace Brivatec.Sdk.Client.Localization
{
    /// <summary>
    /// Reads localization text, one entry a line: the text id, "=", then the text, e.g.
    /// LOC_OK=OK
    /// The first "=" ends the id, so texts may hold "=". In the text "\n" is a line break and
    /// "\\" a backslash. Empty lines and lines starting with "#" are skipped.
    /// </summary>
    public static class LocalizationReader
    {
        /// <summary>
        /// Returns a Dictionary&lt;string, string&gt; from text id to text; a repeated id keeps
        /// its last text.
        /// </summary>
        public static object Read(string text)
        {
            var entries = new Dictionary<string, string>();
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // A byte order mark may start the file.
                if (i == 0)
                {
                    line = line.TrimStart('\uFEFF');
                }

                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }

                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    throw new FormatException(string.Format("Localization line {0} has no '=': {1}", i + 1, line));
                }

                entries[line.Substring(0, separator).Trim()] = Unescape(line.Substring(separator + 1));
            }

            return entries;
        }

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value;
            }

            var result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    var next = value[++i];
                    result.Append(next == 'n' ? '\n' : next);
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }
    }
}
