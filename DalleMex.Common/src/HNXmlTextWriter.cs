using System.Text;
using System.Xml;

namespace DalleMex.Common
{
    /// <summary>
    /// An XML text writer that writes into a <see cref="System.Text.StringBuilder"/>.
    /// </summary>
    public sealed class HNXmlTextWriter : XmlTextWriter
    {
        /// <summary>
        /// Constructs a writer that appends to the given text.
        /// </summary>
        /// <param name="text">The text to write into</param>
        public HNXmlTextWriter(StringBuilder text)
            : base(new HNStringWriter(text))
        {
        }

        /// <summary>
        /// Constructs a writer that appends to the given text using the given encoding.
        /// </summary>
        /// <param name="text">The text to write into</param>
        /// <param name="encoding">The encoding reported by the writer</param>
        public HNXmlTextWriter(StringBuilder text, Encoding encoding)
            : base(new HNStringWriter(text, encoding))
        {
        }
    }
}
