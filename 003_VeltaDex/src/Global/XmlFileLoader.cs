/*
 * Reads a file holding a sequence of top-level XML elements, deserializes each one into T with a
 * single XmlSerializer, and returns them in file order. This is the format XmlFileSaver writes.
 */
namespace VeltaDex.Global
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public class XmlFileLoader
    {
        public static List<T> LoadFile<T>(string file) where T : class
        {
            XmlReader reader = null;
            FileStream stream = null;

            XmlReaderSettings settings = new XmlReaderSettings();

            List<T> elementList = new List<T>();

            // Checked before opening, so a missing file raises FileNotFoundException without the
            // path in it.
            if (!File.Exists(file))
            {
                throw new System.IO.FileNotFoundException();
            }

            try
            {
                stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                // Fragment conformance accepts more than one root element, as written by
                // XmlFileSaver.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                reader = XmlReader.Create(stream, settings);
                XmlSerializer s = new XmlSerializer(typeof(T));
                T t = (T)s.Deserialize(reader);
                // The same reader is passed to Deserialize again and again, so each call continues
                // after the element read before. The loop ends only when Deserialize yields null.
                while (t != null)
                {
                    elementList.Add(t);
                    t = (T)s.Deserialize(reader);
                }
            }
            finally
            {
                // Runs on success and on failure, so the file handle is released even when
                // Deserialize throws.
                if (reader != null)
                    reader.Close();
                if (stream != null)
                    stream.Close();
            }
            return elementList;
        }

    }
}
