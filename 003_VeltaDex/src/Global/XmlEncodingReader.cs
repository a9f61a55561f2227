/*
 * An XmlTextReader that stores an Encoding given through SetEncoding and returns it from Encoding,
 * which is null until set and hides the base reader's Encoding property.
 */
namespace VeltaDex.Global
{
    using System.Xml;
    using System.Text;
    public class XmlEncodingReader : XmlTextReader
    {
        private Encoding encoding = null;

        public void SetEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public Encoding Encoding
        {
            get
            {
                return this.encoding;
            }
        }

        public XmlEncodingReader() : base() { }

    }
}
