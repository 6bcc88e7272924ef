/*
 * Records an attack's result as flat strings of ids and numbers and rebuilds unit objects from the
 * current combat model when read. The constructors join per-unit values with underscores in
 * matching order, so position i in ids, hitPoints, crit and lifes describes the same unit.
 * GetUnits splits them back into parallel lists.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;


namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Event that can be triggered when one or more units are hit.
	/// </summary>
	[Serializable]
	public class UnitHitEvent : BaseEvent, IResultEvent, ISerializable
	{
		protected int attackerId = -1;
		/// <summary>
		/// Example: units 4 and 7 hit for 10 and 3 give ids "4_7" and hitPoints "10_3".
		/// </summary>
		protected string ids="";
		/// <summary>
		/// Kept separate from ids; it may list a different number of units, including none.
		/// </summary>
		protected string stunIds="";
		protected string hitPoints="";
		protected string crit="";
		protected string lifes="";
		
		protected UnitHitEvent(SerializationInfo info, StreamingContext context): base(info, context)
		{ }

		public UnitHitEvent()
		{ }
	
		/// <summary>
		/// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitHitEvent"/> class.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="hp">Hit point removed from unit.</param>
		/// <param name="isCriticalHit">If set to <c>true</c> is critical hit.</param>
		/// <param name="attacker">Attacker.</param>
		public UnitHitEvent(GameUnit unit, int hp, bool isCriticalHit, GameUnit attacker)
		{
			attackerId =attacker.Id;
			hitPoints=hp.ToString();
			ids=unit.Id.ToString();
			crit=isCriticalHit.ToString();
			// Stores the unit's life at construction time, unlike the list constructor, which
			// takes lives from the caller.
			lifes=unit.Life.ToString();
		}
		
		/// <summary>
		/// units, lifesList, hps and criticalHits must have at least units.Count entries in the
		/// same order; stunUnits is joined independently.
		/// </summary>
		public UnitHitEvent(ArrayList units, ArrayList lifesList, ArrayList hps, ArrayList criticalHits, ArrayList stunUnits, GameUnit attacker)
		{
			attackerId=attacker.Id;
			for(int i=0;i<units.Count;i++){
				GameUnit unit=(GameUnit)units[i];
				int hp=(int)hps[i];
				int life=(int)lifesList[i];
				bool crit=(bool)criticalHits[i];
				ids+=unit.Id.ToString();
				hitPoints+=hp.ToString();
				this.crit+=crit.ToString();
				this.lifes+=life.ToString();
				// Separators go only between entries, so a single unit leaves no trailing
				// underscore.
				if(i!=units.Count-1)
				{
					ids+="_";
					hitPoints+="_";
					this.crit+="_";
					this.lifes+="_";
				}
			}
			for(int i=0;i<stunUnits.Count;i++){
				GameUnit stunUnit=(GameUnit)stunUnits[i];
				stunIds+=stunUnit.Id.ToString();
				if(i!=stunUnits.Count-1)
				{
					stunIds+="_";
				}
			}
		}

		/// <summary>
		/// Gets the attacker.
		/// </summary>
		/// <value>The attacker.</value>
		public GameUnit Attacker
		{
			get{
				// Resolved from the model at read time, not stored as an object.
				return Combat.Model.GetUnit(attackerId);
			}
		}
		
		public void GetUnits(out ArrayList units, out ArrayList hps, out ArrayList criticalHits, out ArrayList currentLifes, out ArrayList stunUnits)
		{
			units=new ArrayList();
			stunUnits=new ArrayList();
			hps=new ArrayList();
			criticalHits=new ArrayList();
			currentLifes=new ArrayList();
			// Only ids drops empty entries; if ids is empty the loop runs zero times, so the other
			// lists are never indexed.
			string[] idsList=ids.Split(new char[1]{'_'}, StringSplitOptions.RemoveEmptyEntries);
			string[] hitPointsList=hitPoints.Split(new char[1]{'_'});
			string[] critList=crit.Split(new char[1]{'_'});
			string[] lifesList=lifes.Split(new char[1]{'_'});
			string[] stunIdsList=stunIds.Split(new char[1]{'_'});
			GameModel model=Combat.Model;
			for(int i=0;i<idsList.Length;i++){
				units.Add(model.GetUnit(Convert.ToInt32(idsList[i])));
				hps.Add(Convert.ToInt32(hitPointsList[i]));
				// crit holds "True"/"False" from bool.ToString, which Convert.ToBoolean reads
				// back.
				criticalHits.Add(Convert.ToBoolean(critList[i]));
				currentLifes.Add(Convert.ToInt32(lifesList[i]));
			}
			// Splitting an empty string yields one empty entry, so this check keeps it from being
			// parsed as an id.
			if(stunIds!="")
			{
				for(int i=0;i<stunIdsList.Length;i++){
					stunUnits.Add(model.GetUnit(Convert.ToInt32(stunIdsList[i])));
				}
			}
		}

		public bool ContainsUnitId(int id)
		{
			// Matches whole tokens only, so id 1 is not found in "12_3".
			return Array.IndexOf(ids.Split(new char[1]{'_'}), id.ToString()) >= 0;
		}
	}
}
