/*
 * Names the send and receive messages for performing actions and syncing the model.
 */
namespace GarroTix.NetworkedCombatSystem.Networking
{
    public enum NetworkMessages
    {
        SendPerformAction,
        SendSyncModel,
        ReceivePerformAction,
        ReceiveSyncModel,

    }
}
