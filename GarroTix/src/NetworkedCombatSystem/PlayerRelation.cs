/*
 * Classifies a player's relation as Me, Friend or Enemy.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum PlayerRelation
    {
        Me,
        Friend,
        Enemy
    }

}
