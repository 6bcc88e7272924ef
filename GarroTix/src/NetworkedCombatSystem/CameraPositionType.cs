/*
 * Enumerates two camera position kinds: one named iPhone and a catch-all Other.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum CameraPositionType
    {
        iPhone,
        Other,
    }
}
