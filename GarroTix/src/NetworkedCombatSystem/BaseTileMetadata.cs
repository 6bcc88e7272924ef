/*
 * Serializable base for metadata objects attached to map tiles on a named layer. Subclasses
 * override the virtual descriptors and the HandleAdd and HandleRemove hooks. A tile's container
 * calls Added and Removed, which store the tile and run those hooks. Persistence has two paths:
 * binary through GetObjectData and the serialization constructor, and XML through ToXml, FromXml
 * and the static CreateFromXml, which rebuilds the concrete subclass named in the Type attribute.
 * Types lists the base type and the loaded subclasses, built on first read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GarroTix.NetworkedCombatSystem.Model;
using UnityEngine;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
    public abstract class BaseTileMetadata: ISerializable
    {
		protected string layer;
		
		protected GameTileModel tile = null;
		
		[NonSerialized]
        public static List<Type> types = null;
		
        public GameTileModel Tile 
		{
			get
			{
				return this.tile;
			}
		}
		   
        public string Layer 
        {
            get
            {
				return layer;
			}
			
			set
			{
				layer = value;
			}
        }

        /// <summary>
        /// Cached in types after the first read, so the assembly scan runs once unless types is set
        /// back to null.
        /// </summary>
        public static List<Type> Types
        {
            get
            {
                if (types == null)
                {
                    types = CollectTypes();
                }
                return types;
            }
        }
        
        /// <summary>
        /// The base type goes first, then each subclass found in any loaded assembly; IsSubclassOf
        /// matches indirect subclasses as well as direct ones.
        /// </summary>
        private static List<Type> CollectTypes()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(BaseTileMetadata));
            Assembly[] asms = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asmb in asms)
            {
                foreach (Type type in asmb.GetTypes())
                {
                    if (type.IsSubclassOf(typeof(BaseTileMetadata)))
                    {
                        list.Add(type);
                    }
                }
            }

            return list;
        }

		protected BaseTileMetadata(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
		}
    	
		public BaseTileMetadata()
		{
			// A new instance starts on the default layer, which ActiveLayer treats as active.
			Layer = GameModel.DefaultLayer;
		}

        public virtual string HumanName { get { return "Base"; } }
        public virtual string ShortName { get { return ""; } }
        public virtual string Code { get { return GetType().Name; } }
        public virtual bool MultiplePlacement { get { return true; } }
		public virtual List<string> AllowedLayers { get { return new List<string>(); } }
		
		/// <summary>
		/// An empty AllowedLayers accepts any layer. Otherwise a layer matches an entry exactly or
		/// by prefix, so an entry "Floor" accepts both "Floor" and "Floor2".
		/// </summary>
		public bool IsLayerAllowed(string layer)
		{
			if(AllowedLayers.Count == 0)
				return true;
			
			foreach (string ls in AllowedLayers)
            {
                if ((ls == layer) || layer.StartsWith(ls))
                    return true;
            }						
			return false;
			
		}
		
		public virtual string Group { get { return ""; } }		
		
		public bool ActiveLayer
		{
			get
			{
				// The default layer counts as active without a call to GameModel.Instance.
				return this.Layer == GameModel.DefaultLayer || GameModel.Instance.IsLayerActive(this.Layer);
			}
		}
		
		public virtual bool InspectorGUI() // returns true if value changes
        {
            return false;
        }
		
        #region ==================================================== SERIALIZATION ==========================================================
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
		}
        
        /// <summary>
        /// Subclasses call this and then add their own attributes to the returned node;
        /// CreateFromXml depends on the Type attribute written here.
        /// </summary>
        public virtual XmlNode ToXml(XmlDocument doc)
        {
            XmlNode parentNode = doc.CreateElement("Meta");
            
            XmlHelper.SetAttribute(parentNode, "Type", GetType().FullName);
			XmlHelper.SetAttribute(parentNode, "Layer", Layer);
            
            return parentNode;
        }
        
        public virtual void FromXml(XmlNode node)  
        {
			Layer = XmlHelper.GetAttribute<string>(node, "Layer");
        }

		/// <summary>
		/// Resolves the Type attribute through Configuration.GetType, builds the class with its
		/// parameterless constructor and lets FromXml read the rest. It returns null for the base
		/// type itself, and also for a name that does not resolve, after logging a Notice.
		/// </summary>
		public static BaseTileMetadata CreateFromXml(XmlNode node)
        {
            string className = XmlHelper.GetAttribute<string>(node, "Type");

            Type type = Configuration.GetType(className);
            
            if( type == typeof(BaseTileMetadata) )
                return null;
            
            if(type == null)
            {
                Logging.Log(LogLevel.Notice, "Cannot create object of type: " + className );
                return null;
            }
            
            BaseTileMetadata newInstance = Activator.CreateInstance(type) as BaseTileMetadata;
            
            newInstance.FromXml(node);
            
            return newInstance;
        }
		
		/// <summary>
		/// Deep copy through a binary serialize and deserialize round trip, so it runs
		/// GetObjectData and the serialization constructor.
		/// </summary>
		public virtual BaseTileMetadata Clone()
		{
			return ObjectCopier.Clone(this);
		}
		#endregion ==================================================== SERIALIZATION ==========================================================
		
		public void Added(GameTileModel tile)
		{
			this.tile = tile;
			// tile is set before the hook, so HandleAdd overrides can already read Tile.
			HandleAdd(tile);
		}
		
		public void Removed(GameTileModel tile)
		{
			// The stored tile is left unchanged here.
			HandleRemove(tile);
		}
		
		protected virtual void HandleAdd(GameTileModel tile)
		{
			
		}
		
		protected virtual void HandleRemove(GameTileModel tile)
		{
			
		}
		
		/// <summary>
		/// Any failed conversion gives 0, such as "abc" or a number outside the int range. A null
		/// string also gives 0, because Convert.ToInt32 returns 0 for null.
		/// </summary>
		public static int SafeInt(string val)
		{
			int result;
            try
            {
                result = Convert.ToInt32(val);
            }
            catch
            {
                result = 0;
            }
            return result;
		}
    }
}
