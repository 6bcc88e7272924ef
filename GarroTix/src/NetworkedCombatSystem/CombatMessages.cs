/*
 * Declares combat message kinds, with ModelUpdated as the single member.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum CombatMessages
    {
        ModelUpdated,

    }
}
