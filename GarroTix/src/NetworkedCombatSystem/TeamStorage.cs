/*
 * Singleton, created on first use, that holds lists of players and units. InitFromModel refills
 * both lists from Combat, while AddPlayer and AddUnit add to them directly; each unit takes its
 * owner, controller and faction from the player found by team name.
 */
using System.Collections.Generic;

using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	public class TeamStorage
	{
		private List<Player> players = new List<Player>();
		private List<GameUnit> units = new List<GameUnit>();

		private static TeamStorage instance = null;

		public static TeamStorage Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new TeamStorage();
				}
				return instance;
			}
		}

		public List<Player> Players
		{
			get { return players; }
		}

		public List<GameUnit> Units
		{
			get { return units; }
		}

		public void Clear()
		{
			players.Clear();
			units.Clear();
		}

		public void InitFromModel()
		{
			Clear();

			foreach(Player p in Combat.PlayerManager.Players)
			{
				players.Add(p);
			}

			foreach(GameUnit u in Combat.Model.Units)
			{
				units.Add(u);
			}
		}

		public int AddPlayer(string teamName, UnitFaction faction, UnitControllerType controller, string label)
		{
			return AddPlayer(teamName, faction, controller, label, "");

		}

		public int AddPlayer(string teamName, UnitFaction faction, UnitControllerType controller, string label, string networkId)
		{
            // The number of players at this moment is passed as the first constructor argument.
            int cnt = players.Count;
            Player newPlayer = new Player(cnt, teamName, int.MaxValue, faction, controller, label, networkId);
            this.players.Add(newPlayer);

			return newPlayer.Id;
		}

		public int AddUnit(GameUnit unit, string name, string teamName)
		{
			Player p = GetPlayerByName(teamName);
			if(p == null)
			{
				Logging.Log(LogLevel.ERROR, "Cannot find team: " + teamName);
				return -1;
			}
            unit.Id = GenerateUnitId(p);
			unit.OwnerId = p.Id;
			unit.Name = name;
			unit.Controller = p.Controller;
			unit.Faction = p.Faction;
			units.Add(unit);
			return unit.Id;
		}

		/// <summary>
		/// Adds one to the count of all stored units, then adds the owner's Id plus one, times 100:
		/// owner 0 with no units gives 1 + 100 = 101, and owner 1 with three units stored gives 4 +
		/// 200 = 204.
		/// </summary>
		private int GenerateUnitId(Player owner)
		{
			int cnt = units.Count + 1;
			return cnt + (owner.Id + 1) * 100;
		}

		private Player GetPlayerByName(string name)
		{
			// Linear search; the first player with a matching name is returned.
			foreach(Player p in players)
			{
				if(p.Name == name)
				{
					return p;
				}
			}

			return null;
		}
	}
}
