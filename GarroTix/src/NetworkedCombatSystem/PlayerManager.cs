/*
 * Owns the combat's player list. SerializationHelper handles the other fields, and the list is
 * written separately under the key "players". Every lookup scans the list and returns the first
 * match or null. SetPlayerWon and SetPlayerLost go through the id lookup, so they expect each
 * player's Id to equal its position in the list.
 */
using System;
using System.Collections.Generic;
using GarroTix.Core;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
  [Serializable()]
  public class PlayerManager : ISerializable
  {
    [CustomSerialized()]
    private List<Player> players = new List<Player>();

    protected PlayerManager(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Deserialize(this, info, context);
      this.players = SerializationHelper.DeserializeList<Player>(info, "players");
    }

    public PlayerManager()
    {
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Serialize(this, info, context);
      SerializationHelper.SerializeList<Player>(info, "players", this.players);
    }

    public List<Player> Players
    {
      get
      {
        return this.players;
      }      
    }

    public void SetPlayers(List<Player> pl)
    {
      // The list is copied, so later changes to the caller's list do not reach the manager; the
      // Player objects themselves are shared.
      this.players = new List<Player>(pl);
    }

    public Player GetPlayerById(int id)
    {
      // The id is used as a list index: the player with Id 2 must sit at position 2, and anything
      // outside 0 to Count-1 gives null.
      if (id < 0 || id >= this.players.Count)
        return null;

      return this.players[id];
    }

    public Player GetPlayerByName(string name)
    {
      foreach (Player cli in this.players)
      {
        if (cli.Name == name)
          return cli;
      }
      return null;
    }
    
    /// <summary>
    /// Returns null in Single mode; otherwise it returns the first non-AI player whose NetworkId
    /// equals Combat.NodeId.
    /// </summary>
    public Player GetMyNetworkPlayer()
    {
      if (Combat.CombatType == CombatTypes.Single)
        return null;

      foreach (Player cli in this.players)
      {
        if (cli.BelongsToMyNetworkClient())
          return cli;
      }
      return null;
    }

    /// <summary>
    /// Gives the same result as GetFriendPlayer, because in Single mode GetRelation never returns
    /// Friend.
    /// </summary>
    public Player GetCoopNetworkPlayer()
    {
      if (Combat.CombatType == CombatTypes.Single)
        return null;

      foreach (Player cli in this.players)
      {
        if (cli.GetRelation() == PlayerRelation.Friend)
          return cli;
      }
      return null;
    }

    /// <summary>
    /// Unlike GetMyNetworkPlayer this also works in Single mode, where it returns the first
    /// Faction1 player.
    /// </summary>
    public Player GetMyPlayer()
    {
      foreach (Player cli in this.players)
      {
        if (cli.BelongsToMe())
          return cli;
      }
      return null;
    }

    public Player GetFriendPlayer()
    {
      foreach (Player cli in this.players)
      {
        if (cli.GetRelation() == PlayerRelation.Friend)
          return cli;
      }
      return null;
    }

    public Player GetEnemyPlayer()
    {
      foreach (Player cli in this.players)
      {
        if (cli.GetRelation() == PlayerRelation.Enemy)
          return cli;
      }
      return null;
    }

    public Player GetWinner()
    {
      foreach (Player cli in this.players)
      {
        if (cli.Won)
          return cli;        
      }
      return null;
    }

    public Player GetLoser()
    {
      foreach (Player cli in this.players)
      {
        if (cli.Lost)
          return cli;
      }
      return null;
    }

    /// <summary>
    /// Marks whichever player sits at index pl.Id.
    /// </summary>
    public void SetPlayerWon(Player pl)
    {
      this.SetPlayerWon(pl.Id);
    }

    public void SetPlayerWon(int id)
    {
      Player cli = this.GetPlayerById(id);
      if (cli != null)
      {
        cli.Won = true;
      }
    }

    public void SetPlayerLost(Player pl)
    {
      this.SetPlayerLost(pl.Id);
    }

    public void SetPlayerLost(int id)
    {
      Player cli = this.GetPlayerById(id);
      if (cli != null)
      {
        cli.Lost = true;
      }        
    }
        
  }
}
