using System;

namespace DalleMex.Conversion.Hypertext.Parser
{
    /// <summary>
    /// Special exception designed for the DalleMex parser.
    /// </summary>
    public class HnXmlParserException: Exception
    {
        public HnXmlParserException(string message): base(message) {}

        /// <summary>
        /// Keeps the underlying parser failure as InnerException so its details are preserved.
        /// </summary>
        public HnXmlParserException(string message, Exception exception): base(message, exception) {}
    }
}
