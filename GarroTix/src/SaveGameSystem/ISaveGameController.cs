/*
 * Game-side hooks the save system uses to create, save and load each slot's game data.
 */
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.SaveGameSystem
{
    public interface ISaveGameController
    {

        void Init(int maxSlotNums);
        string New();
        string Save();
        void Load(string gameData);
        void Delete(int slotNum);

    }

}
