/*
 * Records an attack as ids for the attacking unit, the target tile, an optional target unit and
 * the weapon, plus a reaction flag. The getters look the ids up through Combat.Model when read, so
 * they return the model's objects as they are at that moment.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class AttackEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int targetUnitId = -1;
		protected int targetTileId = -1;
		protected string weaponId = "";
		protected bool reactionMode = false;

		protected AttackEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public AttackEvent()
		{
		}

		public AttackEvent(GameUnit unit, GameTileModel targetTile, Weapon weapon, bool reactionMode)
		{
			this.unitId = unit.Id;
			this.targetTileId = targetTile.Id;
			this.weaponId = weapon.Id;
			this.reactionMode = reactionMode;

			// The target unit id is taken only when the tile holds a unit; otherwise it stays -1.
			if(!targetTile.IsEmpty())
			{
				this.targetUnitId = targetTile.UnitId;
			}
		}

		public string WeaponId
		{
			get { return weaponId; }
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public GameUnit TargetUnit
		{
			get
			{
				// The -1 marker returns null without asking the model, as happens for an attack on
				// an empty tile.
				if(targetUnitId == -1)
				{
					return null;
				}
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(targetUnitId);
			}
		}

		public int TargetTileId
		{
			get { return targetTileId; }
		}

		public GameTileModel TargetTile
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetTile(targetTileId); }
		}

		public bool ReactionMode
		{
			get { return reactionMode; }
		}
	}
}
