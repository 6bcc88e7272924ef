using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace GarroTix.Core
{
    /// <summary>
    /// Reads and writes the game's XML files, in the encrypted .ft form (AES, the IV first) when
    /// Configuration.USE_ENCRYPTED_SAVE is set, else as plain .xml.
    /// </summary>
    public class CryptoHelper
    {
        private static readonly CryptoHelper instance = new CryptoHelper();

        private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("GarroTix save file"));

        public static CryptoHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Writes path.ft, or path.xml when saves are not encrypted.
        /// </summary>
        public void Save(XmlDocument doc, string path)
        {
            if (!Configuration.USE_ENCRYPTED_SAVE)
            {
                doc.Save(path + ".xml");
                return;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(doc.OuterXml), aes.IV);
                using (FileStream file = File.Create(path + ".ft"))
                {
                    file.Write(aes.IV, 0, aes.IV.Length);
                    file.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Reads whichever form is there, the configured one first; throws when neither is, or
        /// when the file does not decrypt to XML.
        /// </summary>
        public XmlDocument Load(string path)
        {
            bool encrypted = Configuration.USE_ENCRYPTED_SAVE ? File.Exists(path + ".ft") : !File.Exists(path + ".xml");
            XmlDocument doc = new XmlDocument();
            if (!encrypted)
            {
                doc.Load(path + ".xml");
                return doc;
            }
            byte[] bytes = File.ReadAllBytes(path + ".ft");
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                System.Array.Copy(bytes, iv, iv.Length);
                byte[] data = aes.DecryptCbc(new System.ReadOnlySpan<byte>(bytes, iv.Length, bytes.Length - iv.Length), iv);
                doc.LoadXml(Encoding.UTF8.GetString(data));
            }
            return doc;
        }

        public void SavePList(Dictionary<string, int> props, string path)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("plist");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, int> prop in props)
            {
                XmlElement entry = doc.CreateElement("int");
                XmlHelper.SetAttribute(entry, "key", prop.Key);
                entry.InnerText = prop.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                root.AppendChild(entry);
            }
            Save(doc, path);
        }

        /// <summary>
        /// The stored values, or an empty dictionary when there is no file.
        /// </summary>
        public Dictionary<string, int> LoadPList(string path)
        {
            Dictionary<string, int> props = new Dictionary<string, int>();
            if (!File.Exists(path + ".ft") && !File.Exists(path + ".xml"))
                return props;
            foreach (XmlNode entry in Load(path).DocumentElement.SelectNodes("int"))
                props[XmlHelper.GetAttribute<string>(entry, "key")] = int.Parse(entry.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            return props;
        }
    }
}
