/*
 * Holds the tile metadata attached to one parent object and filters it by layer. Most lookups see
 * only metadata on active layers, while FullMetaObjectsList and the layer-specific finds see all
 * of it. Adding goes through a per-type check for metadata that disallows multiple placement. Adds
 * and removals notify the metadata only when the parent is a GameTileModel. The list is saved
 * either as a binary-serialized list or as a MetaObjects XML element with one child per object.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
	public class MetaObjectsContainer: ISerializable
	{
        /// <summary>
        /// Written by SerializeList in GetObjectData and read back in the serialization
        /// constructor, both under the key metaObjects.
        /// </summary>
        [CustomSerialized]
		protected List<BaseTileMetadata> metaObjects = new List<BaseTileMetadata>();
		public static readonly string MetaObjectsNodeName = "MetaObjects";
		
		protected MetaObjectsContainer(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
			metaObjects = SerializationHelper.DeserializeList<BaseTileMetadata>(info, "metaObjects");
		}
		
		public MetaObjectsContainer(object parent)
		{
			Parent = parent;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
			SerializationHelper.SerializeList(info, "metaObjects", metaObjects);
		}
		
		public object Parent
		{
			get;
			private set;
		}
		
        public List<BaseTileMetadata> MetaObjects
        {
            get
            {
				// Builds a new list on each read with only active-layer entries, so adding to the
				// result does not change the container.
				List<BaseTileMetadata> result = new List<BaseTileMetadata>();
				foreach (BaseTileMetadata btm in metaObjects)
                {
                    if (btm.ActiveLayer)
                        result.Add(btm);
                }
				return result;
            }
        }
		
		public List<BaseTileMetadata> FullMetaObjectsList
		{
			get
			{
				// The live list, including inactive layers. Changes made here skip the placement
				// check and the Added and Removed notifications.
				return this.metaObjects;
			}
			
			set
			{
				this.metaObjects = value;
			}
		}
		
		public List<T> FindMetaObjects<T>() where T: BaseTileMetadata
        {
        	List<T> result = new List<T> ();
			
			foreach (BaseTileMetadata obj in metaObjects)
            {
                if ( ! obj.ActiveLayer)
                    continue;

                // The as cast matches T and its subclasses.
                T o = obj as T;

                if (o != null)
                {
                    result.Add(o);
                }
            }
			
        	return result;
        }     
		
		public List<T> FindMetaObjects<T>(string layer) where T: BaseTileMetadata
        {
        	List<T> result = new List<T> ();
			
			foreach (BaseTileMetadata obj in metaObjects)
            {
                // Matches the layer exactly and does not filter by active layer.
                if(obj.Layer != layer)
					continue;

                T o = obj as T;

                if (o != null)
                {
                    result.Add(o);
                }
            }
			
        	return result;
        }     
		
        public T FindMetaObject<T>() where T: BaseTileMetadata
        {
			// Returns the first match in list order, or null.
			List<T> objs = FindMetaObjects<T>();
			
			if(objs.Count > 0)
				return objs[0];
				
			return null;
        }
		
		public T FindMetaObject<T>(string layer) where T: BaseTileMetadata
        {
			List<T> objs = FindMetaObjects<T>(layer);
			
			if(objs.Count > 0)
				return objs[0];
				
			return null;
        }
		
		////////////////////////Xml
		
		public XmlNode MetaObjectsToXml(XmlDocument doc)
		{
			XmlElement mto = doc.CreateElement(MetaObjectsNodeName);
			foreach (BaseTileMetadata m in metaObjects)
			{
				mto.AppendChild(m.ToXml(doc));
			}
			return mto;
		}
		
		public void MetaObjectsFromXml(XmlNode node)
		{
			// Replaces the whole list. Children that CreateFromXml cannot build, or that break the
			// placement rule, are dropped, and each kept one gets an Added call.
			metaObjects.Clear();
			
			foreach(XmlNode node2 in node.ChildNodes)
			{
				BaseTileMetadata meta = BaseTileMetadata.CreateFromXml(node2);
				if(meta != null)
				{
					if (MultiplePlacementOk(meta, meta.Layer))					
					{
						metaObjects.Add(meta);
						Added(meta);
					}
				}
			}
		}

		////////////////////////


		public void AddMetaObject(BaseTileMetadata obj, string layerName)
		{
			if(metaObjects.Contains(obj))
				return;
			// The layer is written before the placement check, so a rejected object still ends up
			// with layerName.
			obj.Layer = layerName;
			
			if(MultiplePlacementOk(obj, obj.Layer))
			{			
				metaObjects.Add(obj);
				Added(obj);
			}
		}

		public void RemoveMetaObject(BaseTileMetadata obj, string layer)
		{
			// Removes the object only when it sits on the given layer.
			if(metaObjects.Contains(obj) && obj.Layer == layer)
			{
				metaObjects.Remove(obj);
				Removed(obj);
			}
		}

		public void RemoveMetaObject(BaseTileMetadata obj)
		{
			// This overload does not remove an object on an inactive layer.
			if(metaObjects.Contains(obj) && obj.ActiveLayer)
			{
				metaObjects.Remove(obj);
				Removed(obj);
			}
		}
		
		/// <summary>
		/// A Parent that is not a GameTileModel gets no notifications.
		/// </summary>
		private void Added(BaseTileMetadata meta)
		{
			GameTileModel tile = Parent as GameTileModel;
			if(tile == null)
				return;
			
			meta.Added(tile);
		}
		
		private void Removed(BaseTileMetadata meta)
		{
			GameTileModel tile = Parent as GameTileModel;
			if(tile == null)
				return;
			
			meta.Removed(tile);
		}
		
		/// <summary>
		/// Objects that allow multiple placement always pass. Others fail when an object of exactly
		/// the same runtime type is already on that layer; subclasses do not count.
		/// </summary>
		public bool MultiplePlacementOk(BaseTileMetadata meta, string layer)
		{
			if(meta.MultiplePlacement)
				return true;
			
			foreach (BaseTileMetadata obj in metaObjects)
            {
				if( layer == obj.Layer && obj.GetType() == meta.GetType())
				{
					return false;
				}
			}
			return true;
		}
		
		public void Strip()
		{
			// Builds a fresh list, so references taken earlier from FullMetaObjectsList still hold
			// the dropped entries. Dropped objects get no Removed call.
			List<BaseTileMetadata> meta2 = new List<BaseTileMetadata>();
			foreach (BaseTileMetadata m in metaObjects)
            {
				if(m.ActiveLayer)
					meta2.Add(m);
            }
			metaObjects = meta2;
		}
		
	}	
}
