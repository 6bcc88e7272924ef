/*
 * Distinguishes three combat modes: Single, Multiplayer and MasterClient.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum CombatTypes
    {
        Single,
        Multiplayer,
        MasterClient
    }
}
