using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	/**
	 * The models are shared among the clients, but built using different models.
	 * The reason why the client sends the actions instead of direct changes is
	 * a need to know, who is the sender of that change.
	 */
    [Serializable()]
    public abstract class BaseAction : ISerializable, IAction
    {
        /// <summary>
        /// Stays -1 when the parameterless constructor is used, until SenderId is assigned.
        /// </summary>
        protected int senderId = -1;
        protected bool nestedMode = false;

        //-------------------------------------------------------------------------------------
        // Serialization code
        //-------------------------------------------------------------------------------------

        /** Deserialization constructor */
        protected BaseAction(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        /** Make the default constructor public in this case to allow public instantiation */
        public BaseAction() {}

        public BaseAction(int senderId)
        {
            this.senderId = senderId;
        }

        /// <summary>
        /// Must stay paired with the deserialization constructor, since both go through
        /// SerializationHelper.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        //-------------------------------------------------------------------------------------

        public abstract List<IResultEvent> Execute();

        //-------------------------------------------------------------------------------------
        
        protected GameModel model
        {
            get { return GameModel.Instance; }
        }

        public Player Sender
        {
            // Looks the player up on every read.
            get { return Combat.PlayerManager.GetPlayerById(senderId); }
        }

        public int SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }

        public virtual void ExecuteNested(List<IResultEvent> resultEvents)
        {
            // Set before Execute runs so that Execute can tell it was called from another action.
            // Nothing here sets it back to false, so it stays on for this instance.
            nestedMode = true;
            resultEvents.AddRange(Execute());
        }
    }
}
