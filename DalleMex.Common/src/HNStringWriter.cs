using System.IO;
using System.Text;

namespace DalleMex.Common
{
    /// <summary>
    /// A string writer that writes into a <see cref="System.Text.StringBuilder"/> and reports the given encoding.
    /// </summary>
    public sealed class HNStringWriter : StringWriter
    {
        private readonly Encoding encoding;

        public HNStringWriter(StringBuilder text)
            : this(text, Encoding.UTF8)
        {
        }

        public HNStringWriter(StringBuilder text, Encoding encoding)
            : base(text)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}
