/*
 * A stats record: a message name, an integer value, and a set of string keys held as the key set
 * of a dictionary whose values are set to 0. Matches checks whether given keys are all present,
 * Aggregate adds another message's value into this one, and CreateEmpty copies the name and keys
 * with a value of 0, ready to accumulate matching messages. The plain fields serialize through
 * SerializationHelper's reflection pass, while the CustomSerialized keys dictionary is written and
 * read separately. ToXml and FromXml round-trip the record as XML attributes, with each key as an
 * attribute set to '*'.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using GarroTix.Core;
using UnityEngine;
namespace GarroTix.NetworkedCombatSystem.Stats
{
    [System.Serializable]
    public class StatsMessage : ISerializable
    {

        /// <summary>
        /// Excluded from the reflection pass; GetObjectData stores it instead under 'keys:keys' and
        /// 'keys:vals'.
        /// </summary>
        [CustomSerialized]
        Dictionary<string, int> keys;
        int statsValue = 0;
        string messageName = "";


        /// <summary>
        /// The helper first restores statsValue and messageName, then keys is rebuilt from its
        /// arrays, mirroring the order in GetObjectData.
        /// </summary>
        protected StatsMessage(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
            keys = SerializationHelper.DeserializeDictionary<string, int>(info, "keys");

        }
        /// <summary>
        /// The message name joins the key set as well, so Matches(name) finds it:
        /// StatsMessage("kills", 1, "sword") holds the keys {sword, kills}.
        /// </summary>
        public StatsMessage(string messageName, int val, params string[] testKeys)
        {
            this.keys = new Dictionary<string, int>();

            foreach (string key in testKeys)
            {
                this.keys[key] = 0;
            }
            keys[messageName] = 0;
            this.messageName = messageName;
            this.statsValue = val;
        }
        private StatsMessage()
        {

        }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
            SerializationHelper.SerializeDictionary<string, int>(info, "keys", keys);

        }
        public string MessageName
        {
            get
            {
                return messageName;
            }
        }

        public Dictionary<string, int> Keys
        {
            get
            {
                return keys;
            }
        }

        public int StatsValue
        {
            get
            {
                return statsValue;
            }
        }
        /// <summary>
        /// True when the name and every test key are in this message's key set; extra keys held
        /// here don't affect the result.
        /// </summary>
        public bool Matches(string messageName, params string[] testKeys)
        {
            int val;
            if (!keys.TryGetValue(messageName, out val))
                return false;
            foreach (string key in testKeys)
            {
                if (!keys.TryGetValue(key, out val))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when this message holds all of the other message's keys, so a message with keys {a,
        /// b} matches one with {a}, but not the reverse.
        /// </summary>
        public bool Matches(StatsMessage message)
        {
            int val;
            foreach (string key in message.Keys.Keys)
            {
                if (!keys.TryGetValue(key, out val))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds only the value; the name and keys of mes are ignored.
        /// </summary>
        public void Aggregate(StatsMessage mes)
        {
            this.statsValue += mes.statsValue;
        }
        /// <summary>
        /// The key dictionary is copied, so later changes to either message's keys don't reach the
        /// other.
        /// </summary>
        public StatsMessage CreateEmpty()
        {
            StatsMessage msg = new StatsMessage();
            msg.keys = new Dictionary<string, int>(this.Keys);
            msg.messageName = this.messageName;
            msg.statsValue = 0;
            return msg;
        }

        /// <summary>
        /// The reserved attributes '_name' and '_val' hold the name and the value, and each key
        /// becomes an attribute whose value is '*'.
        /// </summary>
        public void ToXml(XmlNode node)
        {
            XmlHelper.SetAttribute(node, "_name", messageName);
            XmlHelper.SetAttribute(node, "_val", statsValue);
            foreach (string key in keys.Keys)
            {
                XmlHelper.SetAttribute(node, key, "*");
            }
        }


        /// <summary>
        /// Keys are recovered as the attributes whose value is exactly '*', so '_name' becomes a
        /// key only if the message name itself is '*'.
        /// </summary>
        public static StatsMessage FromXml(XmlNode node)
        {
            StatsMessage msg = new StatsMessage();
            msg.messageName = XmlHelper.GetAttribute<string>(node, "_name");
            msg.statsValue = XmlHelper.GetAttribute<int>(node, "_val");
            msg.keys = new Dictionary<string, int>();
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.Value == "*")
                {
                    msg.keys[attr.Name] = 0;
                }
            }
            return msg;
        }
    }
}
