/*
 * A result event that records a change in unit turn order. It carries the unit concerned, the
 * order before and after, and a list of UnitsMatchData, each pairing a unit with an old and a new
 * index. The three lists go through SerializationHelper's list methods under their field names,
 * after the base event writes its own data, and the serialization constructor reads them back
 * under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
    public class OrderListChangedEvent : BaseEvent, IResultEvent, ISerializable
    {
        protected GameUnit unit;

        [CustomSerialized]
        protected List<GameUnit> oldOrderList;

        [CustomSerialized]
        protected List<GameUnit> newOrderList;

        [CustomSerialized]
        private List<UnitsMatchData> matchList;
		
		protected OrderListChangedEvent(SerializationInfo info, StreamingContext context): base(info, context)
		{		
			oldOrderList = SerializationHelper.DeserializeList<GameUnit>(info, "oldOrderList");
			newOrderList = SerializationHelper.DeserializeList<GameUnit>(info, "newOrderList");
			matchList = SerializationHelper.DeserializeList<UnitsMatchData>(info, "matchList");
		}
		
        public OrderListChangedEvent(GameUnit unit, List<GameUnit> oldOrderList, List<GameUnit> newOrderList,
            List<UnitsMatchData> matchList)
         {
            // The lists are stored by reference, not copied, so later edits by the caller show
            // through.
            this.unit = unit;
            this.oldOrderList = oldOrderList;
            this.newOrderList = newOrderList;
            this.matchList = matchList;
         }
		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first; the key strings must match those read in the
			// serialization constructor.
			base.GetObjectData(info, context);
			
			SerializationHelper.SerializeList<GameUnit>(info, "oldOrderList", oldOrderList);
			SerializationHelper.SerializeList<GameUnit>(info, "newOrderList", newOrderList);
			SerializationHelper.SerializeList<UnitsMatchData>(info, "matchList", matchList);
		}
        public List<UnitsMatchData> MatchList
        {
            get
            {
                return matchList;
            }
        }
        public List<GameUnit> NewOrderList
        {
            get
            {
                return newOrderList;
            }
        }
        public List<GameUnit> OldOrderList
        {
            get
            {
                return oldOrderList;
            }
        }
        public GameUnit Unit
        {
            get
            {
                return unit;
            }
        }
    }

    [Serializable]
    public class UnitsMatchData : ISerializable
    {
		protected UnitsMatchData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
		}
		
        public UnitsMatchData(GameUnit unit, int oldInd, int newInd)
        {
            Unit = unit;
            OldIndex = oldInd;
            NewIndex = newInd;
        }

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
		}
		
        public GameUnit Unit { get; private set; }
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }

        public override string ToString()
        {
            // Unit must be set, since this calls Dump on it.
            return "Unit: " + Unit.Dump() + "; OldInd: " + OldIndex + "; NewInd: " + NewIndex;
        }
    }
}
