/*
 * An inventory item owned by a unit's container, plus a generic deep-copy helper. An item knows
 * its container, and through that container's holder it finds the unit carrying it. Activate and
 * GetAvailableTiles are inert defaults for subclasses to override. Cloning goes through
 * ObjectCopier, a binary serialize and deserialize round trip in memory.
 */
using System;
using GarroTix.NetworkedCombatSystem.Model;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
	//Unit containes unit items
	[Serializable]
	public class UnitItem: ISerializable
	{
		protected string id;
		protected string name;
        protected string description;
		
		protected ObjectContainer container;
		
		#region ==================================================== SERIALIZATION ==========================================================
		public UnitItem()
    	{
    	}

		protected UnitItem(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
		}
		#endregion ==================================================== SERIALIZATION ==========================================================		

		public string Id
		{
			get
			{
				return id;
			}
			
			set
			{
				id = value;
			}
		}
		
		public string Name
		{
            get
            {
				return name;
            }
			
            set
            {
				name = value;
            }
		}

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

		public ObjectContainer Container
		{
			get
			{
				return container;	
			}
		}
		
		/// <summary>
		/// Only stores the reference; the container's own item list is not touched here.
		/// </summary>
		public void AssignContainer(ObjectContainer cont)
		{
			container = cont;
		}
		
		public void RemoveContainer()
		{
			 container = null;
		}
		
		public GameUnit GetUnit()
		{
			if(container == null)
				return null;
			
			// Null when the item has no container or the holder is not a GameUnit.
			return container.Holder as GameUnit;	
		}
		
		//These functions allow units to manage inventory of objects
        public virtual bool Activate(GameTileModel tile, List<IResultEvent> resultEvents, params object[] specialArguments)
        {
            return false;
        }
		
		public virtual ArrayList GetAvailableTiles()
		{
			return new ArrayList();
		}
		
		public UnitItem Clone()
		{
			return ObjectCopier.Clone(this);
		}
	}
	
	public static class ObjectCopier
	{
		public static T Clone<T>(T source)
		{
        // The check uses the static type T, so a serializable object passed as a non-serializable
        // T still throws. Because it runs before the null check, a null source of such a T throws
        // too.
        if (!typeof(T).IsSerializable)
	        {
	            throw new ArgumentException("The type must be serializable.", "source");
	        }
	
	        // Don't serialize a null object, simply return the default for that object
	        if (Object.ReferenceEquals(source, null))
	        {
	            return default(T);
	        }

	        IFormatter formatter = new BinaryFormatter();
	        Stream stream = new MemoryStream();
	        using (stream)
	        {
	            formatter.Serialize(stream, source);
	            // Rewinds to the start so Deserialize reads what was just written.
	            stream.Seek(0, SeekOrigin.Begin);
	            return (T)formatter.Deserialize(stream);
	        }
		}
	}
}
