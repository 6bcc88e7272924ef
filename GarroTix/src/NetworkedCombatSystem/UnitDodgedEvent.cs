/*
 * Records which units dodged by joining their ids into one string separated by underscores, which
 * GetUnits splits and looks up through Combat.Model.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class UnitDodgedEvent : BaseEvent, IResultEvent
	{
		protected string ids = "";

		protected UnitDodgedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public UnitDodgedEvent()
		{
		}

		public UnitDodgedEvent(ArrayList units)
		{
			// Units 101 and 203 give "101_203"; no separator follows the last id.
			for(int i = 0; i < units.Count; i++)
			{
				GameUnit u = (GameUnit)units[i];
				ids += u.Id.ToString();
				if(i != units.Count -1)
				{
					ids += "_";
				}
			}
		}

		/// <summary>
		/// An empty list leaves ids as "", which gives no units.
		/// </summary>
		public ArrayList GetUnits()
		{
			string[] idsList = ids.Split('_', StringSplitOptions.RemoveEmptyEntries);

			GarroTix.NetworkedCombatSystem.Model.GameModel m = Combat.Model;

			ArrayList result = new ArrayList();
			// Units come back in the order they were joined.
			foreach(string s in idsList)
			{
				result.Add(m.GetUnit(Convert.ToInt32(s)));
			}
			return result;
		}
	}
}
