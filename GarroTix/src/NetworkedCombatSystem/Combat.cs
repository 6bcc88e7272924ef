/*
 * Static hub for one combat. It holds the combat mode, the local node id, the master flag and the
 * current GameModel that the networked combat code shares. The static constructor creates the
 * network and combat queues on MessageBroker. SubscribeMessages registers a single
 * CombatNetworkSubscriber for perform-action and sync-model network messages. Reset removes every
 * subscriber from both queues and drops the model and subscriber, so the next Start subscribes
 * again. Start needs a model in Challenge state, plus a NodeId outside Single mode, and only the
 * side that runs the game locally starts turns.
 */
using System;
using System.Collections.Generic;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem
{
  // general combat singleton
  public static class Combat
  {
    public static readonly object ActionLocker = new object();    

    private static CombatNetworkSubscriber networkSubscriber = null;

    public static readonly System.Random Random = new System.Random();

    private static string nodeId = "";

    private static bool master = false;
    
    private static GameModel model;
    
    static Combat()
    {
      MessageBroker.Instance.CreateQueue(SystemQueues.NetworkMessages);
      MessageBroker.Instance.CreateQueue(SystemQueues.CombatMessages);                  
    }
        
    public static CombatTypes CombatType
    {      
      get;      
      set;
    }

    public static string NodeId
    {
      get
      {
        return nodeId;
      }
      set
      {
        nodeId = value;
      }
    }

    /// <summary>
    /// Assigning true has no effect unless CombatType is MasterClient, because the getter reports
    /// false in every other mode.
    /// </summary>
    public static bool Master
    {
      get
      {
        if (CombatType != CombatTypes.MasterClient)
          return false;

        return master;
      }
      set
      {
        master = value;
      }
    }

    public static GameModel Model
    {
      get
      {
        return model;
      }

      set
      {
        model = value;
      }
    }

    public static CombatState State
    {
      get
      {
        // Before a model is assigned, State reports Challenge.
        if (model == null)
          return CombatState.Challenge;

        return model.State;
      }
    }

    /// <summary>
    /// These three accessors read GameModel.Instance, not the model field held here.
    /// </summary>
    public static PlayerManager PlayerManager
    {
      get
      {
        return GameModel.Instance.PlayerManagerInstance;
      }
    }

    public static TurnController TurnController
    {
      get
      {
        return GameModel.Instance.TurnControllerInstance;
      }
    }

    public static ActionResolver ActionResolver
    {
      get
      {
        return GameModel.Instance.ActionResolverInstance;
      }
    }

    public static void Reset()
    {
      // Both queues themselves stay, because only the constructor creates them; dropping
      // networkSubscriber lets SubscribeMessages register anew.
      MessageBroker.Instance.RemoveAllSubscribers(SystemQueues.CombatMessages);
      MessageBroker.Instance.RemoveAllSubscribers(SystemQueues.NetworkMessages);      
      Combat.model = null;
      networkSubscriber = null;     
    }

    public static void SubscribeMessages()
    {
      // Repeated calls register nothing more until Reset clears networkSubscriber.
      if (networkSubscriber != null)
        return;
      // ked zacne hra, prihlasi sa bojovy modul ako "network" odberatel, ktory prijma tieto
      // sietove spravy
      networkSubscriber = new CombatNetworkSubscriber();
      List<int> filteredNetworkMessages = new List<int>();
      filteredNetworkMessages.Add((int)NetworkMessages.ReceivePerformAction);
      filteredNetworkMessages.Add((int)NetworkMessages.ReceiveSyncModel);

      MessageBroker.Instance.AddSubscriber(SystemQueues.NetworkMessages, networkSubscriber, filteredNetworkMessages);
              
    }

    public static void Start()
    {
      
      // Any networked mode (Multiplayer or MasterClient) needs a node id, since ownership checks
      // compare players' NetworkId with it.
      if (CombatType != CombatTypes.Single && NodeId == "")
      {
        Logging.Log(LogLevel.Error, "Cannot start multiplayer game when NodeId is not specified !");
        return;
      }

      if (State != CombatState.Challenge)
      {
        Logging.Log(LogLevel.Error, "Called Combat.Start in wrong state: " + State);
        return;
      }

      // Subscribing comes before the local start, so sync and action messages from other nodes are
      // received on every node, including those that skip the block below.
      SubscribeMessages();
           
      // ---- hra beziacka lokalne - ig --------
      if (CombatType == CombatTypes.Single || CombatType == CombatTypes.Multiplayer ||
        Master)     // v pripade full networked hry to spusti iba master
      {
        
        // The order matters: model preparation runs first, then turns start, and only then is the
        // state switched to Game and the update broadcast, so AfterUpdate already sees a running
        // game.
        model.BeforeStart();

        // Outside Multiplayer pl stays null, and TurnController.Start receives no starting player.
        Player pl = null;
        // vo focuse bude prvy pracovat ten, ktoreho controllery zacinaju
        // to je network player 
        if (CombatType == CombatTypes.Multiplayer)
        {
          pl = PlayerManager.GetMyNetworkPlayer();
        }
                
        TurnController.Start(pl);

        model.State = CombatState.Game;

        model.AfterUpdate(true);        
      }
      
    }

    public static void Continue()
    {
      if (CombatType != CombatTypes.Multiplayer)
      {
        Logging.Log(LogLevel.Error, "This method can be called in multiplayer mode only !");
        return;
      }
      // Continue works only in Multiplayer: it clears pending resolved actions, then sends the
      // model.
      model.ActionResolverInstance.Clear();
      model.Send();
    }
  }
}
