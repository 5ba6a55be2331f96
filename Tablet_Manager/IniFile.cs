using System;
using System.Collections.Generic;
using System.IO;

namespace Tablet_Manager
{
    /// <summary>
    /// Reads and writes an ini file beside the executable. Section and key names compare without
    /// case, as in Windows ini files, and a value is the trimmed text after the first '='.
    /// </summary>
    public class IniFile
    {
        private readonly string FilePath;

        public IniFile(string fileName)
        {
            FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// A missing file, section or key gives defaultValue.
        /// </summary>
        public string Read(string section, string key, string defaultValue)
        {
            var items = ReadSection(section);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The section's entries in file order, or null when the file or the section is missing.
        /// </summary>
        public List<KeyValuePair<string, string>> ReadSection(string section)
        {
            var lines = ReadLines();
            int start = FindSection(lines, section, out int end);
            if (start < 0)
            {
                return null;
            }

            var items = new List<KeyValuePair<string, string>>();
            for (int i = start; i < end; i++)
            {
                string key = KeyOf(lines[i]);
                if (key != null)
                {
                    items.Add(new KeyValuePair<string, string>(key, lines[i].Substring(lines[i].IndexOf('=') + 1).Trim()));
                }
            }
            return items;
        }

        /// <summary>
        /// Replaces the key's line, or adds the key at the end of its section, or the section at the
        /// end of the file. Every other line is kept as it is.
        /// </summary>
        public void Write(string section, string key, string value)
        {
            var lines = ReadLines();
            int start = FindSection(lines, section, out int end);
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                start = end = lines.Count;
            }

            int index = lines.FindIndex(start, end - start, line => string.Equals(KeyOf(line), key, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                // Blank lines before the next section stay after the new key.
                while (end > start && lines[end - 1].Trim().Length == 0)
                {
                    end--;
                }
                lines.Insert(end, key + "=" + value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>
        /// The file's lines, none when it is missing.
        /// </summary>
        private List<string> ReadLines()
        {
            return File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath)) : new List<string>();
        }

        /// <summary>
        /// The trimmed text before the first '=', or null for a line with no key.
        /// </summary>
        private static string KeyOf(string line)
        {
            int equal = line.IndexOf('=');
            return equal > 0 ? line.Substring(0, equal).Trim() : null;
        }

        /// <summary>
        /// Returns the index of the first line after the section's header, or -1 when there is
        /// none; end is the index of the next header, or the line count.
        /// </summary>
        private static int FindSection(List<string> lines, string section, out int end)
        {
            int start = -1;
            for (end = 0; end < lines.Count; end++)
            {
                string text = lines[end].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    if (start >= 0)
                    {
                        break;
                    }
                    if (string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        start = end + 1;
                    }
                }
            }
            return start;
        }
    }
}
