/*
 * Gives a file's lines from last to first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.CommonUtils.Utils.Text
{
    /// <summary>
    /// The lines of a text file, last line first.
    /// </summary>
    public class ReverseLineReader : IEnumerable<string>
    {
        private readonly string m_Path;

        public ReverseLineReader(string path)
        {
            m_Path = path;
        }

        public IEnumerator<string> GetEnumerator()
        {
            // The whole file is read when enumeration starts, not when the reader is made. Each
            // enumeration therefore sees the file as it is then, and a missing file throws at that
            // point.
            string[] lines = File.ReadAllLines(m_Path);
            for (int i = lines.Length - 1; i >= 0; i--)
                yield return lines[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
