using System;
using System.Collections.Generic;
using System.IO;

namespace SolmeRio.Util
{
    /// <summary>
    /// Reads and writes single keys of an INI file. Section and key names match without regard
    /// to case, as in Windows INI files.
    /// </summary>
    class IniFile
    {
        /// <summary>
        /// Returns "" when the file, the section or the key is missing.
        /// </summary>
        public static string ReadIniFile(string path, string section, string key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            string current = "";
            foreach (string line in File.ReadAllLines(path))
            {
                if (IsSection(line))
                {
                    current = line.Trim().Trim('[', ']').Trim();
                }
                else if (IsKey(line, key) && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Creates the file, the section or the key as needed, replaces an existing key's value
        /// and keeps every other line.
        /// </summary>
        public static void WriteIniFile(string path, string section, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            bool inSection = false;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSection(lines[i]))
                {
                    inSection = string.Equals(lines[i].Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        insertAt = i + 1;
                    }
                }
                else if (inSection && IsKey(lines[i], key))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines);
                    return;
                }
                else if (inSection && lines[i].Trim() != "")
                {
                    insertAt = i + 1;
                }
            }
            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(path, lines);
        }

        static bool IsSection(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]");
        }

        static bool IsKey(string line, string key)
        {
            int equals = line.IndexOf('=');
            return equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
