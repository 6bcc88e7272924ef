/*
 * A plain pair of integer grid coordinates, i and j, held in public mutable fields.
 */
using System.Runtime.Serialization.Formatters.Binary;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	public class GridPoint
	{
	    public int i = 0;
	    public int j = 0;
		
		public GridPoint(int i, int j)
		{
			this.i = i; this.j = j;
		}
	}
}
