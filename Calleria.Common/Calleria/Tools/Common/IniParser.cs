/*
 * Holds an INI file in memory as an ordered list of sections, each an ordered list of key/value
 * pairs, loaded once by the constructor. Every lookup goes through Section, which finds a section
 * by name ignoring case and can create it at the end of the list. GetSetting and AddSetting work
 * only on the memory copy; nothing reaches the file until SaveSettings rewrites it whole from that
 * copy, so edits made without a later save are lost.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Reads an INI file ([section] lines and key=value lines, ';' comments) into memory; settings
    /// are looked up by section and key without regard to case, added or changed, and written back
    /// by SaveSettings. A missing file reads as empty.
    /// </summary>
    public class IniParser
    {
        /// <summary>
        /// Kept even when the file does not exist, so SaveSettings can create the file there.
        /// </summary>
        private readonly string iniFilePath;
        /// <summary>
        /// Lists rather than dictionaries keep sections and keys in file order for SaveSettings,
        /// and let a key appear twice; GetSetting reads, and AddSetting changes, only the first of
        /// the two.
        /// </summary>
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        public IniParser(string iniPath)
        {
            iniFilePath = iniPath;
            // A missing file leaves the list empty; no nameless section is made until something
            // asks for one.
            if (!File.Exists(iniPath))
            {
                return;
            }
            // Keys above the first [section] line go into a nameless section, which SaveSettings
            // writes back without a header.
            List<KeyValuePair<string, string>> current = Section("", true);
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                // Comment lines are dropped here, so SaveSettings does not write them back.
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header that repeats an earlier name, in any case, finds the existing
                    // section, so its keys are appended there rather than forming a second
                    // section.
                    current = Section(line.Substring(1, line.Length - 2).Trim(), true);
                    continue;
                }
                // Splits at the first '=', so the value may itself hold '=': "a=b=c" gives key "a"
                // and value "b=c".
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    // A line without '=' is kept with a null value: GetSetting reads it as "" and
                    // SaveSettings writes the bare key again.
                    current.Add(new KeyValuePair<string, string>(line, null));
                }
                else
                {
                    current.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
                }
            }
        }

        private List<KeyValuePair<string, string>> Section(string name, bool create)
        {
            foreach (var s in sections)
            {
                // Names compare ordinally ignoring case, so "Internet" finds a section read as
                // "[internet]".
                if (String.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return s.Value;
                }
            }
            if (!create)
            {
                return null;
            }
            var keys = new List<KeyValuePair<string, string>>();
            sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, keys));
            return keys;
        }

        /// <summary>The value of a key, or "" when the section or key is missing.</summary>
        public string GetSetting(string sectionName, string settingName)
        {
            var keys = Section(sectionName, false);
            if (keys != null)
            {
                foreach (var k in keys)
                {
                    if (String.Equals(k.Key, settingName, StringComparison.OrdinalIgnoreCase))
                    {
                        return k.Value ?? "";
                    }
                }
            }
            return "";
        }

        public void AddSetting(string sectionName, string settingName, string settingValue)
        {
            var keys = Section(sectionName, true);
            for (int i = 0; i < keys.Count; i++)
            {
                if (String.Equals(keys[i].Key, settingName, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the value is replaced; the key keeps the spelling it had in the file.
                    keys[i] = new KeyValuePair<string, string>(keys[i].Key, settingValue);
                    return;
                }
            }
            keys.Add(new KeyValuePair<string, string>(settingName, settingValue));
        }

        public void SaveSettings()
        {
            List<string> lines = new List<string>();
            foreach (var s in sections)
            {
                // Skips the nameless section when nothing was put in it, so the file does not
                // start with a stray blank line.
                if (s.Key.Length == 0 && s.Value.Count == 0)
                {
                    continue;
                }
                if (s.Key.Length > 0)
                {
                    lines.Add("[" + s.Key + "]");
                }
                foreach (var k in s.Value)
                {
                    lines.Add(k.Value == null ? k.Key : k.Key + "=" + k.Value);
                }
                lines.Add("");
            }
            // Replaces the whole file, creating it if needed.
            File.WriteAllLines(iniFilePath, lines.ToArray());
        }
    }
}
