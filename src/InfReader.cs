using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    /// <summary>
    /// Reads the text of an inf file as the XML that Inf reads:
    /// &lt;inf&gt;&lt;section name=""&gt;&lt;item key=""&gt;&lt;field&gt;value&lt;/field&gt;&lt;/item&gt;&lt;/section&gt;&lt;/inf&gt;
    /// </summary>
    internal sealed class InfReader : NonXmlDataReader
    {
        private readonly Queue<string> _fields = new Queue<string>();
        private readonly string _path;

        public InfReader(string path)
        {
            // BaseURI stays empty, so the path is kept for the errors.
            _path = path;
            Initialize(path);
        }

        protected override IsolatedXmlNode GetNextNode(string currentState)
        {
            // Null closes the innermost open element: a field, an item, a section, last the inf.
            switch (currentState)
            {
                case StartState:
                    return new IsolatedXmlNode("inf");

                case "inf":
                case "/section":
                    return ReadSection();

                case "section":
                case "/item":
                    return ReadItem();

                case "item":
                case "/field":
                    return _fields.Count > 0 ? new IsolatedXmlNode("field") : null;

                case "field":
                    return new IsolatedXmlNode(XmlNodeType.Text) { Value = _fields.Dequeue() };

                default:
                    return null;
            }
        }

        private IsolatedXmlNode ReadSection()
        {
            var line = PeekLine();
            if (line == null)
            {
                return null;
            }

            DequeueInputLine();
            if (line[0] != '[')
            {
                throw new ParsingException(_path, "An entry stands before the first section.", LineNumber);
            }

            var end = line.IndexOf(']');
            if (end < 0)
            {
                throw new ParsingException(_path, "A section header is missing its ']'.", LineNumber);
            }

            var section = new IsolatedXmlNode("section");
            section.Attributes.Add("name", line.Substring(1, end - 1).Trim());
            return section;
        }

        private IsolatedXmlNode ReadItem()
        {
            var line = PeekLine();
            // The next section header, or the end of the file, closes the section.
            if (line == null || line[0] == '[')
            {
                return null;
            }

            DequeueInputLine();
            while (line.EndsWith("\\"))
            {
                line = line.Substring(0, line.Length - 1) + StripComment(DequeueInputLine() ?? string.Empty);
            }

            var item = new IsolatedXmlNode("item");
            var equals = IndexOutsideQuotes(line, '=', 0);
            if (equals >= 0)
            {
                item.Attributes.Add("key", line.Substring(0, equals).Trim());
                line = line.Substring(equals + 1);
            }

            var start = 0;
            int comma;
            while ((comma = IndexOutsideQuotes(line, ',', start)) >= 0)
            {
                _fields.Enqueue(Unquote(line.Substring(start, comma - start)));
                start = comma + 1;
            }

            _fields.Enqueue(Unquote(line.Substring(start)));
            return item;
        }

        /// <summary>
        /// The next line that holds more than a comment, trimmed and without its comment; it stays
        /// queued. Null at the end of the file.
        /// </summary>
        private string PeekLine()
        {
            string line;
            while ((line = PeekInputLine()) != null && (line = StripComment(line)).Length == 0)
            {
                DequeueInputLine();
            }

            return line;
        }

        private static string StripComment(string line)
        {
            var comment = IndexOutsideQuotes(line, ';', 0);
            return (comment < 0 ? line : line.Substring(0, comment)).Trim();
        }

        /// <summary>
        /// The index of the first such character outside double quotes from start on; -1 when there
        /// is none.
        /// </summary>
        private static int IndexOutsideQuotes(string text, char character, int start)
        {
            var quoted = false;
            for (var i = start; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (text[i] == character && !quoted)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Trims a field and removes its double quotes; "" inside quotes stands for one quote.
        /// </summary>
        private string Unquote(string field)
        {
            var builder = new StringBuilder();
            var quoted = false;
            field = field.Trim();
            for (var i = 0; i < field.Length; i++)
            {
                if (field[i] != '"')
                {
                    builder.Append(field[i]);
                }
                else if (quoted && i + 1 < field.Length && field[i + 1] == '"')
                {
                    builder.Append('"');
                    i++;
                }
                else
                {
                    quoted = !quoted;
                }
            }

            if (quoted)
            {
                throw new ParsingException(_path, "A double quote is left open.", LineNumber);
            }

            return builder.ToString();
        }
    }
}
