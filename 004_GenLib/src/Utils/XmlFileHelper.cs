/*
 * Loads objects from XML files and saves them to XML files with XmlSerializer, in plain text or
 * encrypted (EncryptionManagement: the XML text is encrypted and the file holds it as Base64).
 * A file that is missing or cannot be read, decrypted or deserialised loads as null (the type's
 * default). A loaded object that implements IXmlFileHelperCallback gets OnLoadedFromXml() called.
 * Saving writes a temporary file beside the target first and then replaces the target, so a failed
 * save leaves the previous file as it was; a missing folder is created.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GenLib.Utils
{
    public static class XmlFileHelper
    {
        const string LogSource = "XmlFileHelper";

        public static T LoadFromXml<T>(string path)
        {
            string xml = ReadText(path);
            if (xml == null) return default(T);
            return Deserialize<T>(xml, path);
        }

        public static void SaveToXml(string path, object obj)
        {
            WriteText(path, Serialize(obj));
        }

        public static T LoadFromXmlEncrypted<T>(string path)
        {
            string encrypted = ReadText(path);
            if (encrypted == null) return default(T);

            string xml = EncryptionManagement.DecryptFromBase64(encrypted.Trim());
            if (string.IsNullOrEmpty(xml))
            {
                Logger.Error(LogSource, $"Cannot decrypt \"{path}\"");
                return default(T);
            }
            return Deserialize<T>(xml, path);
        }

        public static void SaveToXmlEncrypted(string path, object obj)
        {
            WriteText(path, EncryptionManagement.EncryptToBase64(Serialize(obj)));
        }

        /// <summary>
        /// Null when the file does not exist or cannot be read.
        /// </summary>
        static string ReadText(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            if (!File.Exists(path))
            {
                Logger.Info(LogSource, $"File not found: \"{path}\"");
                return null;
            }
            try
            {
                return File.ReadAllText(path, Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logger.Error(LogSource, $"Cannot read \"{path}\": {ex.Message}");
                return null;
            }
        }

        static T Deserialize<T>(string xml, string path)
        {
            object obj;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xml))
                {
                    obj = serializer.Deserialize(reader);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException)
            {
                // XmlSerializer wraps the parse error; the inner message says where it is.
                string detail = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Logger.Error(LogSource, $"Cannot load {typeof(T).Name} from \"{path}\": {detail}");
                return default(T);
            }

            var callback = obj as IXmlFileHelperCallback;
            if (callback != null)
            {
                callback.OnLoadedFromXml();
            }
            return (T)obj;
        }

        static string Serialize(object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            var serializer = new XmlSerializer(obj.GetType());
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var text = new Utf8StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, obj);
                }
                return text.ToString();
            }
        }

        static void WriteText(string path, string text)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string temp = path + ".tmp";
                File.WriteAllText(temp, text, new UTF8Encoding(false));
                if (File.Exists(path))
                {
                    File.Replace(temp, path, null);
                }
                else
                {
                    File.Move(temp, path);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Cannot save \"{path}\": {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// A StringWriter whose XML declaration says utf-8, matching the bytes written to the file.
        /// </summary>
        sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
