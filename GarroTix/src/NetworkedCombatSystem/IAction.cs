/*
 * Describes an executable action that yields result events and is tied to a sending player's id.
 */
using System.Collections.Generic;
namespace GarroTix.NetworkedCombatSystem
{
    public interface IAction
    {
        List<IResultEvent> Execute();

        Player Sender { get; }
        int SenderId { get; set; }
    }

}
