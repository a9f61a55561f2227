/*
 * Saves a list of T as a sequence of XML elements with no declaration, one per item, through
 * XmlChunkWriter. That writer removes the xsi and xsd declarations, so the file reads back with
 * XmlFileLoader. The current file is copied to a temporary file before it is replaced, and that
 * copy is put back if writing fails. The second overload also keeps a backup under a name the
 * caller chooses.
 */
namespace VeltaDex.Global
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;

    public class XmlFileSaver
    {
        public static bool SaveFile<T>(List<T> elementList, string saveFile) where T : class
        {
            bool successfullySaved = false;
            string backupFile = "";
            XmlWriterSettings settings = null;
            XmlChunkWriter writer = null;
            FileStream fs = null;

            try
            {
                // GetTempFileName creates an empty file, so backupFile exists from here on. The
                // finally block deletes it.
                backupFile = System.IO.Path.GetTempFileName();
                if (File.Exists(saveFile))
                {
                    // The old file is deleted after being copied because the FileStream below uses
                    // CreateNew, which throws if the file exists.
                    File.Copy(saveFile, backupFile, true);
                    File.Delete(saveFile);
                }

                settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.Indent = true;

                fs = new FileStream(saveFile, FileMode.CreateNew, FileAccess.Write);
                writer = new XmlChunkWriter(XmlWriter.Create(fs, settings));

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                XmlSerializer s = new XmlSerializer(typeof(T));
                // Each item is written as its own top-level element in the same fragment stream.
                foreach (T t in elementList)
                    s.Serialize(writer, t);
                successfullySaved = true;
            }
            catch
            {
                // Any exception ends up here and the method returns false. The writer and stream
                // are closed with their own errors ignored. Both are then set to null so the
                // finally block does not close them again.
                try { if (writer != null) writer.Close(); } catch { }
                try { if (fs != null) fs.Close(); } catch { }
                writer = null;
                fs = null;
                // The stream is closed first so the partly written file can be deleted. The backup
                // is then copied to the save path.
                if (File.Exists(saveFile))
                    File.Delete(saveFile);
                if (File.Exists(backupFile))
                    File.Copy(backupFile, saveFile);
                successfullySaved = false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                if (fs != null)
                    fs.Close();
                // The temporary copy is removed whether or not the save succeeded.
                if (File.Exists(backupFile))
                    File.Delete(backupFile);
            }
            return successfullySaved;
        }

        /// <summary>
        /// Copies the current file to backupFile before saving. The old backupFile is deleted first
        /// because File.Copy without overwrite throws when the target exists. Errors in these steps
        /// are not caught and reach the caller.
        /// </summary>
        public static bool SaveFile<T>(List<T> elementList, string saveFile, string backupFile) where T : class
        {
            if (File.Exists(saveFile))
            {
                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }
                File.Copy(saveFile, backupFile);
            }
            return (SaveFile<T>(elementList, saveFile));
        }
    }
}
