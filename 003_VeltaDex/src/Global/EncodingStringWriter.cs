/*
 * StringWriter that reports a caller-chosen Encoding instead of the default one. Code that reads
 * the writer's Encoding, such as an XmlWriter writing its declaration, sees that value.
 */
using System.IO;
using System.Text;

namespace VeltaDex.Global
{
    internal class EncodingStringWriter : StringWriter
    {
        private Encoding encoding;

        public EncodingStringWriter()
        {
        }

        public EncodingStringWriter(StringBuilder sb)
            : base(sb)
        {
        }

        public EncodingStringWriter(StringBuilder sb, Encoding encoding)
            : base(sb)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get 
            {
                // This is null unless the constructor that takes an Encoding was used. The text is
                // still kept as a .NET string, so the value is only reported.
                return this.encoding;
            }
        }
    }
}
