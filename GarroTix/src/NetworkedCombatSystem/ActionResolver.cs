using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;

namespace GarroTix.NetworkedCombatSystem
{
	/**
	 * This object gets an IAction and executes it. It also records all
	 * results from the actions in a queue.
	 */
	[Serializable()]
    public class ActionResolver : ISerializable
    {
		private IAction currentAction = null;

		[CustomSerialized]
		private List<IResultEvent> resultEvents = null;
		
		//----------------------------------------------------------------------
		// Serialization code
		//----------------------------------------------------------------------

		/** Deserialization constructor */
		protected ActionResolver(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
			resultEvents = SerializationHelper.DeserializeList<IResultEvent>(info, "resultEvents");
		}
		
		/** Make the default constructor public in this case to allow public instantiation */
		public ActionResolver() {}
		
		/** Serialization method */
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
			SerializationHelper.SerializeList<IResultEvent>(info, "resultEvents", resultEvents);
		}

		//----------------------------------------------------------------------
		// Public Code
		//----------------------------------------------------------------------
		
        public IAction CurrentAction 
        {
        	get { return currentAction; }
        	set { currentAction = value; }
        }

		public List<IResultEvent> ResultEvents
        {
			get { return resultEvents; }
			set { resultEvents = value; }
        }

        public void Clear()
        {
            currentAction = null;
            resultEvents = null;
        }

		public void PerformAction(IAction action)
		{
			lock (Combat.ActionLocker)
			{
				if (Combat.CombatType == CombatTypes.MasterClient && !Combat.Master)
				{
					// If we are not the master client, and we got the request to perform an action,
					// than this means we are inside the master client offline mode
					// The action goes to the master in this resolver's bytes (ToByteArray).
					currentAction = action;

					MessageBroker.Instance.SendMessage(
						SystemQueues.NetworkMessages,
						this,
                        NetworkMessages.SendPerformAction,
						this);

					return;
				}

				currentAction = action;

				Logging.Log(LogLevel.Debug, "Action: " + action + " ActionSender: " + action.Sender.Id);
				if (!Combat.TurnController.PlayerCanGo(action.Sender))
				{
					Logging.Log("Action refused as player cannot make his turn at this moment !!");
					return;
				}

				ResultEvents = new List<IResultEvent>();

				GameModel.Instance.BeforeAction();
				List<IResultEvent> execResult = action.Execute();
				if (execResult == null)
				{
					Logging.Log(LogLevel.Error, "Action critical error: resultEvents is NULL");
					return;
				}

				ResultEvents.AddRange(execResult);
				GameModel.Instance.AfterAction();

				// Finally after actions are done, we should check if some actions were
				// executed directly while some components were busy with other processing.
				Combat.TurnController.ProcessQueues();

				GameModel.Instance.AfterUpdate(false);
			}
		}
		
		//----------------------------------------------------------------------
		// Serialization methods
		//----------------------------------------------------------------------
		
		//---------------------------------------------------------------------
		public byte[] ToByteArray()
		{
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize(ms, this);
			byte[] res = ms.ToArray();
			ms.Close();
			
			return res;			
		}
		
		//---------------------------------------------------------------------
		public static IAction FromByteArray(byte[] data)
		{
			MemoryStream ms = new MemoryStream(data);
			ms.Position = 0;
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new NetworkTypesBinder();
			IAction ma = (bf.Deserialize(ms) as ActionResolver).CurrentAction;
			ms.Close();

			return ma;
		}
    }
}
