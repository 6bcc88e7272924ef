using System.Xml;
using UnityEngine;

namespace GarroTix.Core
{
    public static class Storage
    {
        /// <summary>
        /// The XML resource at that Resources path (no extension), or null when there is none.
        /// </summary>
        public static XmlDocument LoadXmlResource(string path)
        {
            TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
            if (asset == null)
                return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(asset.text);
            return doc;
        }
    }
}
