/*
 * Converts between XML attribute text and .NET values using the invariant culture, so numbers
 * written on one machine parse the same way on another. DataHelper copies a node's attributes into
 * a Hashtable and writes such a table back through SetAttribute.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace GarroTix.Core
{
    public static class XmlHelper
    {
        public static void SetAttribute(XmlNode node, string name, object value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            // SetNamedItem replaces any attribute of the same name, so setting a name twice keeps
            // only the last value.
            node.Attributes.SetNamedItem(attribute);
        }

        /// <summary>
        /// The attribute's value as T, or T's default when the node lacks it.
        /// </summary>
        public static T GetAttribute<T>(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
                return default(T);
            // Text that T cannot parse makes Convert.ChangeType throw; the default value is
            // returned only when the attribute is absent.
            return (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class DataHelper
    {
        /// <summary>
        /// Attribute name to string value.
        /// </summary>
        public static Hashtable GetAttributesHash(XmlNode node)
        {
            Hashtable hash = new Hashtable();
            foreach (XmlAttribute attribute in node.Attributes)
                hash[attribute.Name] = attribute.Value;
            return hash;
        }

        public static void AddAttributesHash(XmlNode node, Hashtable attributes)
        {
            foreach (DictionaryEntry entry in attributes)
                XmlHelper.SetAttribute(node, entry.Key.ToString(), entry.Value);
        }
    }
}
