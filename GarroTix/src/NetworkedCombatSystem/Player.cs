/*
 * Serializable combat participant. It holds an id, a network node id, action points, a faction, a
 * controller type, won/lost flags and extra turns, and SerializationHelper reads and writes its
 * fields in both directions. The Won and Lost setters keep the two flags from both being true.
 * Relation and ownership queries depend on the static Combat mode and NodeId. In Single mode,
 * Faction1 is the local side. Otherwise a player belongs to the node whose NodeId equals its
 * NetworkId, and AI-controlled players belong to no node.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
  [Serializable()]
  public class Player : ISerializable
  {
    // attributes ----------------------------------
    protected int id = -1;
    protected string networkId = "";
    protected int ap = 0;
    protected int maxAP = 0;
    protected string name = "";
    protected string label = "";
    protected bool won = false;
    protected bool lost = false;
    protected int extraTurns = 0;
    protected UnitFaction faction = UnitFaction.None;
    protected UnitControllerType controller = UnitControllerType.None;    

    // constructors -----------------------------------
    protected Player(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Deserialize(this, info, context);
    }

    public Player()
    {
    }

    public Player(int id, string name, int maxAP, UnitFaction fact, UnitControllerType ctrl,string label, string networkId)
    {
      this.id = id;
      this.name = name;
      this.maxAP = maxAP;
      this.faction = fact;
      this.controller = ctrl;
      this.label = label;      
      this.networkId = networkId;            
    }
        
    // serialization ----------------------------------
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Serialize(this, info, context);
    }

    // methods ---------------------------------------
    public void ResetAP()
    {
      // Refills AP to maxAP; no other field changes.
      this.ap = this.maxAP;
    }
    
    // properties ---------------------------------------
    public string Label
    {
      get { return this.label; }
      set { this.label = value; }
    }
    
    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    public int MaxAP
    {
      get { return this.maxAP; }
      set { this.maxAP = value; }
    }

    public UnitControllerType Controller
    {
      get { return this.controller; }
    }

    public UnitFaction Faction
    {
      get { return this.faction; }
    }

    public bool Lost
    {
      get { return this.lost; }
      set
      {
        // Setting Lost to true clears Won, while setting it to false leaves Won as it was; Won
        // mirrors this below.
        this.lost = value;
        if (this.lost)
        {
          this.won = false;
        }
      }
    }

    public bool Won
    {
      get { return this.won; }
      set
      {
        this.won = value;
        if (this.won)
        {
          this.lost = false;
        }
      }
    }

    public int Id
    {
      get { return this.id; }
    }
            
    public int AP
    {
      get { return this.ap; }
      set { this.ap = value; }
    }

    public string NetworkId
    {
      get { return this.networkId; }
      set { this.networkId = value; }
    }

    public int ExtraTurns
    {
      get { return this.extraTurns; }
      set { this.extraTurns = value; }
    }

    /// <summary>
    /// Single mode knows only Me (Faction1) and Enemy, never Friend.
    /// </summary>
    public PlayerRelation GetRelation()
    {
      if (Combat.CombatType == CombatTypes.Single)
      {        
        if (this.faction == UnitFaction.Faction1)
        {
          return PlayerRelation.Me;
        }
        else
        {
          return PlayerRelation.Enemy;
        }
      }      
      else
      {
        // GetMyNetworkPlayer returns null on a node that owns no player: every player is an
        // enemy there.
        Player myCli = Combat.PlayerManager.GetMyNetworkPlayer();
        if (myCli != null && this.Id == myCli.Id)
        {
          return PlayerRelation.Me;
        }
        else if (myCli != null && this.faction == myCli.Faction)
        {
          return PlayerRelation.Friend;
        }
        else
        {
          return PlayerRelation.Enemy;
        }
          
      }
    }

    public bool BelongsToMe()
    {
      if (Combat.CombatType == CombatTypes.Single)
      {
        return this.Faction == UnitFaction.Faction1;
      }
      else
      {
        return BelongsToMyNetworkClient();
      }
    }

    /// <summary>
    /// In Single mode this answers true for every player, unlike BelongsToMe, which checks the
    /// faction.
    /// </summary>
    public bool BelongsToMyNetworkClient()
    {
      if (Combat.CombatType == CombatTypes.Single)
      {
        return true;
      }
      if (this.Controller == UnitControllerType.AI)
      {
        return false;
      }

      // Network ownership is an exact string match between the player's NetworkId and this node's
      // Combat.NodeId.
      return this.NetworkId == Combat.NodeId;
    }
  }
}
