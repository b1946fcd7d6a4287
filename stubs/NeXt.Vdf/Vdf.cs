// Stand-in for the NeXt.Vdf library (not served by any registry here; the served ValveKeyValue
// package targets netstandard2.1 only, which .NET Framework 4.8 cannot load). It holds only the
// members GarleTro calls: it reads Valve's text KeyValues format ("key" "value" pairs and
// "key" { ... } tables, // comments), with keys matched without regard to case as Steam does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NeXt.Vdf
{
    public class VdfValue
    {
        public string Name { get; internal set; }

        /// <summary>
        /// The child of that name; a value that is no table has none and throws.
        /// </summary>
        public virtual VdfValue this[string key]
        {
            get { throw new KeyNotFoundException(key); }
        }
    }

    public class VdfString : VdfValue
    {
        public string Content { get; internal set; }
    }

    public class VdfInteger : VdfValue
    {
        public long Content { get; internal set; }
    }

    public class VdfTable : VdfValue
    {
        private readonly Dictionary<string, VdfValue> m_Children = new Dictionary<string, VdfValue>(StringComparer.OrdinalIgnoreCase);

        public override VdfValue this[string key]
        {
            get { return m_Children[key]; }
        }

        internal void Add(VdfValue value)
        {
            m_Children[value.Name] = value;
        }
    }

    public class VdfDeserializer
    {
        private readonly string m_Text;
        private int m_Position;

        private VdfDeserializer(string text)
        {
            m_Text = text;
        }

        public static VdfDeserializer FromFile(string path)
        {
            return new VdfDeserializer(File.ReadAllText(path));
        }

        /// <summary>
        /// The file's top-level table. A value that reads as a whole number is a VdfInteger, any
        /// other a VdfString. Throws FormatException on text that is not KeyValues.
        /// </summary>
        public VdfValue Deserialize()
        {
            string name = ReadToken();
            if (name == null)
                throw new FormatException("Empty VDF document");
            return ReadValue(name);
        }

        private VdfValue ReadValue(string name)
        {
            SkipWhiteSpace();
            if (m_Position < m_Text.Length && m_Text[m_Position] == '{')
            {
                m_Position++;
                VdfTable table = new VdfTable { Name = name };
                while (true)
                {
                    SkipWhiteSpace();
                    if (m_Position >= m_Text.Length)
                        throw new FormatException("Unclosed table " + name);
                    if (m_Text[m_Position] == '}')
                    {
                        m_Position++;
                        return table;
                    }
                    table.Add(ReadValue(ReadToken()));
                }
            }

            string content = ReadToken();
            if (content == null)
                throw new FormatException("Missing value of " + name);
            long number;
            if (long.TryParse(content, out number))
                return new VdfInteger { Name = name, Content = number };
            return new VdfString { Name = name, Content = content };
        }

        private void SkipWhiteSpace()
        {
            while (m_Position < m_Text.Length)
            {
                if (char.IsWhiteSpace(m_Text[m_Position]))
                    m_Position++;
                else if (string.CompareOrdinal(m_Text, m_Position, "//", 0, 2) == 0)
                    while (m_Position < m_Text.Length && m_Text[m_Position] != '\n')
                        m_Position++;
                else
                    break;
            }
        }

        private string ReadToken()
        {
            SkipWhiteSpace();
            if (m_Position >= m_Text.Length)
                return null;
            if (m_Text[m_Position] == '{' || m_Text[m_Position] == '}')
                throw new FormatException("Unexpected " + m_Text[m_Position] + " at " + m_Position);

            StringBuilder token = new StringBuilder();
            if (m_Text[m_Position] != '"')
            {
                while (m_Position < m_Text.Length && !char.IsWhiteSpace(m_Text[m_Position]) && m_Text[m_Position] != '{' && m_Text[m_Position] != '}')
                    token.Append(m_Text[m_Position++]);
                return token.ToString();
            }

            m_Position++;
            while (m_Position < m_Text.Length && m_Text[m_Position] != '"')
            {
                if (m_Text[m_Position] == '\\' && m_Position + 1 < m_Text.Length)
                    m_Position++;
                token.Append(m_Text[m_Position++]);
            }
            if (m_Position >= m_Text.Length)
                throw new FormatException("Unclosed string");
            m_Position++;
            return token.ToString();
        }
    }
}
