/*
 * Starts a level from the command line and prints what it set going. Two or more arguments whose
 * first names one of NetworkGame.Roles go to NetworkGame. Otherwise the campaign and level, each
 * with a GameStarter default, are started, and the model's level, players, units with their
 * weapons and, during combat, the coming turns go to the console.
 */
using System;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix
{
    /// <summary>
    /// Plays the host's part: runs the start as the engine would and prints what was set going.
    /// Arguments: [campaign] [level].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Needs at least two arguments, so one role name alone is read as a campaign name.
            if (args.Length > 1 && NetworkGame.Roles.Contains(args[0]))
                return new NetworkGame().Run(args);
            string campaign = args.Length > 0 ? args[0] : GameStarter.DefaultCampaign;
            // The level is taken only from the second argument; "MyCampaign" alone pairs that
            // campaign with the default level.
            string level = args.Length > 1 ? args[1] : GameStarter.DefaultLevel;
            GameModel model;
            try
            {
                model = new GameStarter().Start(campaign, level);
            }
            catch (System.IO.FileNotFoundException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Print(model);
            return 0;
        }

        public static void Print(GameModel model)
        {
            // Grid.M and Grid.N are printed as M x N exactly as the grid reports them.
            Console.WriteLine("Level: " + model.StoryId + "/" + model.LevelName + " (" + model.Grid.M + "x" + model.Grid.N + "), state " + model.State);
            foreach (Player player in model.PlayerManagerInstance.Players)
                Console.WriteLine("Player " + player.Id + ": " + player.Name + " (" + player.Faction + ", " + player.Controller + ")" + (player.Won ? " won" : "") + (player.Lost ? " lost" : ""));
            foreach (GameUnit unit in model.Units)
            {
                List<string> weapons = new List<string>();
                // Only items that are Weapons are listed; other carried items are skipped.
                foreach (UnitItem item in unit.Container.Objects)
                {
                    Weapon weapon = item as Weapon;
                    if (weapon != null)
                        weapons.Add(weapon.Name + " " + weapon.GetAmmoCountString());
                }
                Console.WriteLine("Unit " + unit.Id + ": " + unit.Name + " [" + unit.Class + "] owner " + unit.OwnerId + ", tile " + unit.SafeTileId
                    + ", life " + unit.Life + "/" + unit.MaxHealth + ", AP " + unit.AP + ", weapons: " + string.Join(", ", weapons));
            }
            // Turn data exists only while the combat runs, so a finished or drawn model prints no
            // current unit.
            if (model.State != CombatState.Game)
                return;
            // Reads the current player and unit from the static Combat, not from the model passed
            // in.
            Console.WriteLine("Current: " + Combat.TurnController.GetCurrentPlayer().Name + ", unit " + Combat.TurnController.GetCurrentUnit().Name);
            List<string> order = new List<string>();
            // The cast requires the active turn controller to be an InitiativeTurnController; the
            // 6 asks for the next six turns.
            foreach (GameUnit unit in ((InitiativeTurnController)Combat.TurnController).GetUnitsInOrder(6))
                order.Add(unit.Name);
            Console.WriteLine("Next turns: " + string.Join(" > ", order));
        }
    }
}
