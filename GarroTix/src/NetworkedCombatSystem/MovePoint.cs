/*
 * One step of a path: a tile id, an AP value and an int-to-bool map, serialized through custom
 * code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class MovePoint : ISerializable
	{
		protected int tileId = -1;
		protected int ap = 0;

		[CustomSerialized] private Dictionary<int, bool> unitsVisibility = new Dictionary<int, bool>();

		/// <summary>
		/// SerializationHelper restores the plain fields, and the map is read separately under
		/// "unitsVisibility"; GetObjectData writes it under the same key, so the two names must
		/// match.
		/// </summary>
		protected MovePoint(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
			unitsVisibility = SerializationHelper.DeserializeDictionary<int, bool>(info, "unitsVisibility");
		}

		public MovePoint()
		{
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
			SerializationHelper.SerializeDictionary<int, bool>(info, "unitsVisibility", unitsVisibility);
		}

		public Dictionary<int, bool> UnitsVisibility
		{
			get { return unitsVisibility; }
		}

		public int AP
		{
			get { return ap; }
			set { ap = value; }
		}

		public int TileId
		{
			get { return tileId; }
			set { tileId = value; }
		}
	}
}
