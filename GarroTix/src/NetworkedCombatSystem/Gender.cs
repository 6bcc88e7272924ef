/*
 * Enumerates two gender values, Male and Female.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum Gender
    {
        Male,
        Female
    }
}
