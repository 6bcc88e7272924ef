/*
 * Records that a unit used an item, keeping the unit's id and the item id string; Unit looks the
 * id up through Combat.Model whenever it is read, and ItemId is returned as given.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ItemUsedEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected string itemId = "";

		protected ItemUsedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ItemUsedEvent()
		{
		}

		public ItemUsedEvent(GameUnit unit, string itemId)
		{
			this.unitId = unit.Id;
			this.itemId = itemId;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public string ItemId
		{
			get { return itemId; }
		}
	}
}
