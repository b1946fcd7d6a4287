/*
 * Reads, writes and deletes key=value entries of an ini file. Each call loads every line, locates
 * the key within its [section] and, for writes, saves all lines back. FindKey and IsSection share
 * the rule that headers and keys match ignoring case and surrounding spaces. Every call rereads
 * the file, so nothing is cached between calls and outside edits are seen at once.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// An ini file of [section] headers and key=value lines, read and written in place. Section
    /// and key names are matched without regard to case.
    /// </summary>
    public class IniFile
    {
        private readonly string m_FileName;

        public IniFile(string i_FileName)
        {
            m_FileName = i_FileName;
        }

        /// <summary>
        /// The key's value, or an empty string when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string i_Section, string i_Key, bool i_Trim)
        {
            if (!File.Exists(m_FileName))
                return string.Empty;

            List<string> lines = new List<string>(File.ReadAllLines(m_FileName));
            int index = FindKey(lines, i_Section, i_Key);
            if (index < 0)
                return string.Empty;

            // The value is everything after the first '=', so a=b=c reads as b=c. Without
            // trimming, spaces around the value are kept.
            string value = lines[index].Substring(lines[index].IndexOf('=') + 1);
            return i_Trim ? value.Trim() : value;
        }

        /// <summary>
        /// Writes the key, adding the section when it is missing; a null value deletes the key.
        /// Returns false when the file cannot be written.
        /// </summary>
        public bool IniWriteValue(string i_Section, string i_Key, string i_Value)
        {
            try
            {
                // A missing file starts as an empty list, so a write creates it.
                List<string> lines = File.Exists(m_FileName) ? new List<string>(File.ReadAllLines(m_FileName)) : new List<string>();
                int index = FindKey(lines, i_Section, i_Key);
                if (i_Value == null)
                {
                    if (index >= 0)
                        lines.RemoveAt(index);
                }
                else if (index >= 0)
                {
                    // The whole line is replaced with the caller's spelling of the key, which
                    // drops the old key's casing and spacing.
                    lines[index] = i_Key + "=" + i_Value;
                }
                else
                {
                    // The first matching header is used. A missing section is appended as a new
                    // header at the end of the file.
                    int section = lines.FindIndex(line => IsSection(line, i_Section));
                    if (section < 0)
                    {
                        lines.Add("[" + i_Section + "]");
                        section = lines.Count - 1;
                    }
                    int end = section + 1;
                    while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                        end++;
                    // Steps back over blank lines ending the section so the new key follows its
                    // last entry. For example, [A], x=1, blank, [B] becomes [A], x=1, y=2, blank,
                    // [B].
                    while (end > section + 1 && lines[end - 1].Trim().Length == 0)
                        end--;
                    lines.Insert(end, i_Key + "=" + i_Value);
                }

                string folder = Path.GetDirectoryName(Path.GetFullPath(m_FileName));
                Directory.CreateDirectory(folder);
                // The file is rewritten even when nothing changed, so deleting a key from a
                // missing file creates an empty one.
                File.WriteAllLines(m_FileName, lines);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only IO and access errors become false; other exceptions propagate.
                return false;
            }
        }

        private static bool IsSection(string i_Line, string i_Section)
        {
            string line = i_Line.Trim();
            return line.StartsWith("[") && line.EndsWith("]") &&
                   string.Equals(line.Substring(1, line.Length - 2).Trim(), i_Section, StringComparison.OrdinalIgnoreCase);
        }

        private static int FindKey(List<string> i_Lines, string i_Section, string i_Key)
        {
            // Keys before the first header never match, since inSection starts false.
            bool inSection = false;
            for (int i = 0; i < i_Lines.Count; i++)
            {
                string line = i_Lines[i].Trim();
                if (line.StartsWith("["))
                {
                    // Every header resets inSection, so a key is found only until the next section
                    // begins.
                    inSection = IsSection(line, i_Section);
                    continue;
                }

                int equals = line.IndexOf('=');
                // Requires a non-empty name before '=', so a line like =x is skipped. The first
                // match in the section is returned.
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), i_Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
