/*
 * Routes messages from the network queue in a networked combat. A non-master peer replaces its
 * model with a received GameModel, and the master resolves received actions. Either message
 * arriving where it does not belong, including in single mode, is logged at Notice and dropped.
 * Other queues and message types are ignored.
 */
using System;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.Networking
{
    public class CombatNetworkSubscriber: IMessageSubscriber
    {
        private const int ReceiveSyncModelMessage = (int)NetworkMessages.ReceiveSyncModel;
        private const int ReceivePerformActionMessage = (int)NetworkMessages.ReceivePerformAction;

        #region IMessageSubscriber implementation

        public void OnMessage (string queueName, Message message)
        {
            if(queueName != SystemQueues.NetworkMessages)
                return;
			
            if(message.MessageType == ReceiveSyncModelMessage)
            {
                if(Combat.CombatType == CombatTypes.Single || Combat.Master)
                {
                    Logging.Log(LogLevel.Notice, "Got ReceiveSyncModel message in Master or single mode");
                    return;
                }
                // The cast requires the payload to be a GameModel.
                GameModel.LoadState((GameModel) message.MessageObject);
            }
            else if (message.MessageType == ReceivePerformActionMessage)
            {
                if(Combat.CombatType == CombatTypes.Single || !Combat.Master)
                {
                    Logging.Log(LogLevel.Notice, "Got ReceivePerformAction message in single or non-master mode");
                    return;
                }
                GameModel.Instance.ActionResolverInstance.PerformAction((IAction) message.MessageObject);
            }
        }

        #endregion

        public CombatNetworkSubscriber()
        {

        }
	}
}
