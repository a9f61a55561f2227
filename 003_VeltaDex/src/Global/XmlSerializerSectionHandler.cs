/*
 * Implements a configuration section handler that reads the CLR type named in the section's type
 * attribute and deserializes the whole section into that type. The serializing methods produce XML
 * that this handler can read. They serialize with empty namespaces, then add a type attribute
 * holding the type's full name and assembly name to the bare root tag. SaveObjectToFile writes
 * that XML to a file.
 */
namespace VeltaDex.Global
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Configuration;
    using System.Text;
    using System.IO;

    public class XmlSerializerSectionHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler Implementation
        /// <summary>
        /// Type.GetType must resolve the attribute's text. The "FullName, AssemblyName" form
        /// written by the serializers works for that. When the name does not resolve, GetType
        /// returns null and the XmlSerializer constructor throws.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            XmlSerializer ser;
            Type t;

            System.Xml.XPath.XPathNavigator nav = section.CreateNavigator();
            string typename = nav.Evaluate("string(@type)").ToString();

            t = System.Type.GetType(typename);
            ser = new XmlSerializer(t);
            // Deserialization starts at the section element itself, so its name must match the
            // root element name the serializer expects for that type.
            return ser.Deserialize(new XmlNodeReader(section));
        }
        #endregion

        /// <summary>
        /// This function serializes any object and returns it as
        /// xml text. It sets the type attribute automatically
        /// </summary>
        /// <param name="configObject"></param>
        /// <returns></returns>
        public static string SerializeObjectToConfigXml(object configObject, bool suppressStartDocument)
        {
            string xml;
            System.Xml.XmlWriterSettings xmlSettings;
            StringBuilder output = new StringBuilder();
            EncodingStringWriter swriter = new EncodingStringWriter(output, Encoding.UTF8);
            XmlSerializer serializer;
            serializer = new XmlSerializer(configObject.GetType());
            xmlSettings = new System.Xml.XmlWriterSettings();
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Adding the single empty prefix mapping stops XmlSerializer from writing xsi and xsd
            // declarations on the root.
            ns.Add("", "");
            xmlSettings.Indent = true;
            // When suppressStartDocument is true, the declaration is left out even though
            // WriteStartDocument is still called below.
            if (!suppressStartDocument)
                xmlSettings.OmitXmlDeclaration = false;
            else
                xmlSettings.OmitXmlDeclaration = true;

            XmlWriter xmlWriter = XmlWriter.Create(swriter, xmlSettings);
            xmlWriter.WriteStartDocument();
            serializer.Serialize(xmlWriter, configObject, ns);
            xmlWriter.Flush();
            xml = output.ToString();
            // Every bare opening tag "<" + Name + ">" gets the type attribute. For example, an
            // App.Settings object from assembly App gives <Settings type="App.Settings, App">. A
            // tag that already has attributes does not match, and neither does a root renamed by
            // XmlRoot.
            xml = System.Text.RegularExpressions.Regex.Replace(
                xml, "(<" + configObject.GetType().Name + ")(>)",
                "$1 type=\"" + configObject.GetType().FullName + ", "
                + configObject.GetType().Assembly.GetName().Name + "\"$2");
            return xml;
        }
        /// <summary>
        /// Same output as the overload above, but always with a declaration, using an indented
        /// XmlTextWriter.
        /// </summary>
        public static string SerializeObjectToConfigXml(object configObject)
        {
            string xml;
            System.Xml.XmlTextWriter xmlWriter;
            StringBuilder output = new StringBuilder();
            EncodingStringWriter swriter = new EncodingStringWriter(output, Encoding.UTF8);
            XmlSerializer serializer;
            serializer = new XmlSerializer(configObject.GetType());
            XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add("", "");
            xmlWriter = new XmlTextWriter(swriter);
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.WriteStartDocument();
            serializer.Serialize(xmlWriter, configObject, ns);
            xml = output.ToString();
            xml = System.Text.RegularExpressions.Regex.Replace(
                xml, "(<" + configObject.GetType().Name + ")(>)",
                "$1 type=\"" + configObject.GetType().FullName + ", " 
                + configObject.GetType().Assembly.GetName().Name + "\"$2");
            return xml;
        }
        /// <summary>
        /// Writes the object as config XML, replacing fileName. If serialization throws, the
        /// exception goes on to the caller and no file is touched.
        /// </summary>
        public static void SaveObjectToFile(string fileName, object o)
        {
            string xml;
            System.IO.FileStream fs;
            System.IO.StreamWriter sw;

            try 
            {
                xml = XmlSerializerSectionHandler.SerializeObjectToConfigXml(o);
            }
            catch
            {
                throw;
            }

            // FileMode.Create truncates an existing file. Closing the StreamWriter also closes the
            // FileStream under it.
            fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
            sw = new StreamWriter(fs);
            sw.Write(xml);
            sw.Close();
            return;
        }
    }
}
