using System;
using System.Collections.Generic;

namespace Utility.Parsing
{
    public class IniItem
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Reads INI text: "[Section]" lines open a section, "key=value" lines (split at the first
    /// '=') become items of the section above them.
    /// </summary>
    public class IniParser
    {
        public List<IniItem> IniItemList { get; set; } = new List<IniItem>();

        public void Parse(string text)
        {
            string section = string.Empty;
            foreach (string rawLine in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;

                IniItemList.Add(new IniItem { Section = section, Key = line.Substring(0, eq).Trim(), Value = line.Substring(eq + 1).Trim() });
            }
        }
    }
}
