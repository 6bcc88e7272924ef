/*
 * Enumerates unit factions: None plus two numbered factions.
 */
namespace GarroTix.NetworkedCombatSystem
{
      public enum UnitFaction
    {
        None,
        Faction1,
        Faction2
    }
}
