/*
 * Names four combat stages: Challenge, Game, Draw and Finished.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum CombatState
    {
        Challenge,
        Game,
        Draw,
        Finished
    }
}
