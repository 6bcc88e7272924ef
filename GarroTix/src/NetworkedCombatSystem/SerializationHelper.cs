/*
 * Reflection-based helpers for ISerializable types. Serialize walks the instance fields that
 * reflection returns, skipping NonSerialized and CustomSerialized ones, and writes each into
 * SerializationInfo under its field name, using the suffixes ':null', ':keys'/':vals' and ':enum'
 * for nulls, Hashtables and enums; Deserialize reads the same encoding back into the fields.
 * CustomSerialized fields are left for the owner, who writes them with the typed list and
 * dictionary helpers after calling Serialize, as StatsMessage does for its keys. Every reader goes
 * through TryGetValue, which turns a missing entry into false instead of a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using System.Collections;
namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Marks a field that Serialize and Deserialize skip, so the owning type can store it itself
    /// with the typed helpers below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class CustomSerializedAttribute : Attribute
    {
        public CustomSerializedAttribute()
            : base()
        {
        }
    }
    public static class SerializationHelper
    {
        public static void SerializeList<T>(SerializationInfo info, string name, List<T> list)
        {
            if (list == null)
            {
                // A null list is stored as a null value under the plain name, so DeserializeList
                // reads back null.
                info.AddValue(name, null);
                return;
            }
            // The list itself, not a copy of its items: BinaryFormatter fills a list's items in only
            // after the owner's deserialization constructor has run, so a copy made there would hold
            // nulls.
            info.AddValue(name, list);
        }
        /// <summary>
        /// Returns null both when the entry holds null and when no entry of this name exists,
        /// because TryGetValue leaves default(T) when it fails.
        /// </summary>
        public static List<T> DeserializeList<T>(SerializationInfo info, string name)
        {
            List<T> list = null;
            TryGetValue(info, name, out list);
            return list;
        }

        /// <summary>
        /// Splits the dictionary into parallel arrays stored under name + ':keys' and name +
        /// ':vals'; {a:1, b:2} becomes keys [a, b] and vals [1, 2], paired by index because both
        /// are filled in a single enumeration.
        /// </summary>
        public static void SerializeDictionary<TKey, TValue>(SerializationInfo info, string name, Dictionary<TKey, TValue> dic)
        {
            if (dic == null)
            {
                // A null dictionary writes only this marker, which DeserializeDictionary checks
                // before looking for the arrays.
                info.AddValue(name + ":null", null);
                return;
            }
            TKey[] keys = new TKey[dic.Keys.Count];
            TValue[] vals = new TValue[dic.Keys.Count];
            int i = 0;
            foreach (TKey key in dic.Keys)
            {
                TValue val = dic[key];
                keys[i] = key;
                vals[i] = val;
                i++;
            }
            info.AddValue(name + ":keys", keys);
            info.AddValue(name + ":vals", vals);
        }

        /// <summary>
        /// Returns null for the ':null' marker or when no ':keys' entry exists; otherwise it
        /// rebuilds the dictionary by pairing keys[i] with vals[i].
        /// </summary>
        public static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(SerializationInfo info, string name)
        {
            object obj = null;
            // The marker counts only if it is both found and null; when the marker is missing,
            // reading falls through to the arrays.
            if (TryGetValue(info, name + ":null", out obj) && obj == null)
            {
                return null;
            }
            TKey[] keys = null;
            TValue[] vals = null;
            if (!TryGetValue(info, name + ":keys", out keys))
                return null;
            TryGetValue(info, name + ":vals", out vals);

            // Assigning through the indexer means a repeated key keeps the later value instead of
            // throwing.
            Dictionary<TKey, TValue> dic = new Dictionary<TKey, TValue>();
            for (int i = 0; i < keys.Length; i++)
            {
                TKey key = keys[i];
                TValue val = vals[i];
                dic[key] = val;
            }
            return dic;
        }

        public static void SerializeDictionaryList<TKey, TValue>(SerializationInfo info, string name, Dictionary<TKey, List<TValue>> dic)
        {
            // The dictionary itself, as SerializeList keeps a list: it is rebuilt only after the whole
            // graph has been read, when its lists hold their items.
            info.AddValue(name, dic);
        }

        /// <summary>
        /// Returns the stored dictionary object itself, or null when the name is absent or was
        /// stored as null; following the note above, its entries should not be relied on inside a
        /// deserialization constructor.
        /// </summary>
        public static Dictionary<TKey, List<TValue>> DeserializeDictionaryList<TKey, TValue>(SerializationInfo info, string name)
        {
            Dictionary<TKey, List<TValue>> dic = null;
            TryGetValue(info, name, out dic);
            return dic;
        }

        /// <summary>
        /// Writes each inner dictionary with SerializeDictionary under name + '_l_' + key, then the
        /// outer keys as a list under the name itself; for name 'm' and outer key 3 the inner
        /// entries are 'm_l_3:keys' and 'm_l_3:vals'. Keys are turned into text by string
        /// concatenation.
        /// </summary>
        public static void SerializeDictionaryDictionary<TKey1, TKey2, TValue>(SerializationInfo info, string name, Dictionary<TKey1, Dictionary<TKey2, TValue>> dic)
        {
            List<TKey1> keysList = new List<TKey1>();

            foreach (TKey1 key in dic.Keys)
            {
                Dictionary<TKey2, TValue> val = dic[key];
                string lvlName = name + "_l_" + key;
                SerializeDictionary(info, lvlName, val);
                keysList.Add(key);
            }
            SerializeList(info, name, keysList);
        }

        /// <summary>
        /// Same layout, except the inner names leave out the outer name: outer key 3 gives
        /// 'lvl_3:keys' and 'lvl_3:vals'. DeserializeDictionaryDictionary falls back to this form.
        /// </summary>
        public static void __SerializeDictionaryDictionary<TKey1, TKey2, TValue>(SerializationInfo info, string name, Dictionary<TKey1, Dictionary<TKey2, TValue>> dic)
        {
            List<TKey1> keysList = new List<TKey1>();

            foreach (TKey1 key in dic.Keys)
            {
                Dictionary<TKey2, TValue> val = dic[key];
                string lvlName = "lvl_" + key;
                SerializeDictionary(info, lvlName, val);
                keysList.Add(key);
            }
            SerializeList(info, name, keysList);
        }

        /// <summary>
        /// Never returns null: it gives an empty dictionary when the outer key list is missing or
        /// null. For each key it tries the '_l_' layout first, then the 'lvl_' layout.
        /// </summary>
        public static Dictionary<TKey1, Dictionary<TKey2, TValue>> DeserializeDictionaryDictionary<TKey1, TKey2, TValue>(SerializationInfo info, string name)
        {
            Dictionary<TKey1, Dictionary<TKey2, TValue>> dicDic = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();
            List<TKey1> keysList = DeserializeList<TKey1>(info, name);
            if (keysList == null)
                return dicDic;
            foreach (TKey1 key1 in keysList)
            {
                Dictionary<TKey2, TValue> dic = DeserializeDictionary<TKey2, TValue>(info, name + "_l_" + key1);
         
                // The fallback reads data written by __SerializeDictionaryDictionary.
                if (dic == null)
                    dic = DeserializeDictionary<TKey2, TValue>(info, "lvl_" + key1);
                // An outer key with no readable inner dictionary, or one stored as null, is left
                // out rather than mapped to null.
                if (dic != null)
                    dicDic[key1] = dic;
            }
            return dicDic;
        }
        /// <summary>
        /// Reads back what Serialize wrote: a ":null" marker, an ArrayList, Hashtable arrays,
        /// ":enum" names, or plain values.
        /// </summary>
        public static void Deserialize(object obj, SerializationInfo info, StreamingContext context)
        {

            // Uses the same binding flags as Serialize, so both passes see the same fields.
            FieldInfo[] fieldInfos = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length > 0)
                    continue;
                // CustomSerialized fields are left untouched here; the caller reads them after
                // this returns.
                if (fieldInfo.GetCustomAttributes(typeof(CustomSerializedAttribute), true).Length > 0)
                    continue;

                object _null = null;
                // A ':null' marker holding null sets the field to null; without the marker, the
                // field is read according to its declared type below.
                if (TryGetValue(info, fieldInfo.Name + ":null", out _null) && _null == null)
                {
                    fieldInfo.SetValue(obj, null);
                    continue;
                }

                // An ArrayList is stored whole (see Serialize).
                if (fieldInfo.FieldType == typeof(ArrayList))
                {
                    ArrayList arr = null;
                    if (TryGetValue(info, fieldInfo.Name, out arr))
                        fieldInfo.SetValue(obj, arr);
                }
                else if (fieldInfo.FieldType == typeof(Hashtable))
                {
                    // Hashtable fields are rebuilt from the parallel ':keys' and ':vals' arrays;
                    // when ':keys' is missing, the field keeps the value it had.
                    object[] keys = null;
                    object[] vals = null;
                    if (!TryGetValue(info, fieldInfo.Name + ":keys", out keys))
                        continue;
                    TryGetValue(info, fieldInfo.Name + ":vals", out vals);
                    Hashtable ht = new Hashtable();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        object key = keys[i];
                        object val = vals[i];
                        ht[key] = val;
                    }
                    fieldInfo.SetValue(obj, ht);
                }
                else
                {
                    // Enum fields come back from the name stored under ':enum', parsed against the
                    // field's declared type.
                    string enumValue = null;
                    if (TryGetValue(info, fieldInfo.Name + ":enum", out enumValue) && enumValue != null)
                    {
                        fieldInfo.SetValue(obj, Enum.Parse(fieldInfo.FieldType, enumValue));
                    }
                    else
                    {
                        // Other fields are read as the field's declared type; a missing entry
                        // leaves the field unchanged.
                        object value = null;
                        if (TryGetValue(info, fieldInfo.Name, fieldInfo.FieldType, out value))
                        {
                            fieldInfo.SetValue(obj, value);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Converts the SerializationException that SerializationInfo.GetValue throws for a missing
        /// name into false with default(T), so the readers here can treat every entry as optional.
        /// </summary>
        private static bool TryGetValue<T>(SerializationInfo info, string name, out T val)
        {

            try
            {
                // Only SerializationException is caught; a stored value that does not cast to T
                // still throws.
                val = (T)info.GetValue(name, typeof(T));
                return true;
            }
            catch (SerializationException)
            {
                val = default(T);
                return false;
            }
        }
        /// <summary>
        /// The non-generic form serves Deserialize, where the target type is known only at run time
        /// from FieldInfo.FieldType.
        /// </summary>
        private static bool TryGetValue(SerializationInfo info, string name, Type type, out object val)
        {

            try
            {
                val = info.GetValue(name, type);
                return true;
            }
            catch (SerializationException)
            {
                val = null;
                return false;
            }
        }

        /// <summary>
        /// Picks one encoding per field value and checks them in this order: the ':null' marker,
        /// the whole ArrayList, Hashtable key/value arrays, the enum name, and finally the value
        /// itself.
        /// </summary>
        public static void Serialize(object obj, SerializationInfo info, StreamingContext context)
        {

            FieldInfo[] fieldInfos = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length > 0)
                    continue;
                if (fieldInfo.GetCustomAttributes(typeof(CustomSerializedAttribute), true).Length > 0)
                    continue;
                object val = fieldInfo.GetValue(obj);
                if (val == null)
                {
                    // For a field f holding null, the only entry written is 'f:null', the marker
                    // that Deserialize checks first.
                    info.AddValue(fieldInfo.Name + ":null", null);
                    continue;
                }

                ArrayList list = val as ArrayList;
                if (list != null)
                {
                    // Kept whole, as SerializeList keeps a list.
                    info.AddValue(fieldInfo.Name, list);
                    continue;
                }

                Hashtable ht = val as Hashtable;
                if (ht != null)
                {
                    // The Hashtable is split into parallel object arrays filled in one
                    // enumeration, so keys[i] pairs with vals[i].
                    object[] keys = new object[ht.Keys.Count];
                    object[] vals = new object[ht.Keys.Count];
                    int i = 0;
                    foreach (object key in ht.Keys)
                    {
                        object kval = ht[key];
                        keys[i] = key;
                        vals[i] = kval;
                        i++;
                    }


                    info.AddValue(fieldInfo.Name + ":keys", keys);
                    info.AddValue(fieldInfo.Name + ":vals", vals);
                    continue;
                }
                // Enum.IsDefined throws ArgumentException when the field type is not an enum, such
                // as an object-typed field, and the empty catch turns that into a fall-through to
                // the plain write. An enum value with no defined name also falls through and is
                // stored as a plain value.
                try
                {
                    if (Enum.IsDefined(fieldInfo.FieldType, val))
                    {
                        // Stores the name: for a field f holding UnitDirections.North, 'North'
                        // goes under 'f:enum', and Deserialize parses it back with Enum.Parse.
                        info.AddValue(fieldInfo.Name + ":enum", val.ToString());
                        continue;
                    }
                }
                catch (System.ArgumentException)
                {
                }
                info.AddValue(fieldInfo.Name, val);

            }
        }
    }
}
