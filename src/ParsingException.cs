/*
 * Reports an INF parse failure. The two constructors that take a url and line number append both
 * to the message and keep them in Url and LineNumber, while the other constructors leave Url null
 * and LineNumber zero.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>   An exception that represents a failure to parse an INF file.</summary>
    public class ParsingException : Exception
    {
		public ParsingException()
        {
        }

        public ParsingException(string message) : base(message)
        {
        }

        /// <summary>
        /// Supplies a fixed message that points the reader to the wrapped exception.
        /// </summary>
        public ParsingException(Exception innerException) : base("See inner exception for details", innerException)
        {
        }

        public ParsingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ParsingException(string url, string message, int lineNumber) : base(message + " File: " + url + "  Line number " + lineNumber + '.')
		{
			Url = url;
			LineNumber = lineNumber;
		}

        public ParsingException(string url, string message, Exception innerException, int lineNumber) : base(message + " File: " + url + "  Line number " + lineNumber + '.', innerException)
		{
			Url = url;
			LineNumber = lineNumber;
		}

        protected ParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string Url { get; private set; }

        public int LineNumber { get; private set; }
    }
}
