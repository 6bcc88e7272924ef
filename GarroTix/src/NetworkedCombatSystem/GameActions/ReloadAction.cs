/*
 * Reloads a unit's current weapon for a fixed cost of one AP. Execute returns null when the unit
 * cannot act. It returns an illegal event when AP is short, when there is no ammo-using weapon, or
 * when Reload returns false. Otherwise it takes the AP and reports a WeaponReloadedEvent.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class ReloadAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int unitId = -1;

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected ReloadAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ReloadAction() { }

        /// <summary>
        /// Stores only the unit id and passes the owner id to the base class, and Unit looks the
        /// unit up again from the model at run time.
        /// </summary>
        public ReloadAction(GameUnit unit) : base(unit.OwnerId)
        {
            unitId = unit.Id;
        }

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public static int GetCost(GameUnit unit) { return 1; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }
        //
        ////////////////////////////////////////////////////////////////

        public override List<IResultEvent> Execute()
        {
            // This action has no nested mode, so the CanGo check always applies, and a failed
            // check returns null instead of an event list.
            GameUnit unit = Unit;
            List<IResultEvent> results = new List<IResultEvent>();

            if (!unit.CanGo())
            {
                return null;
            }

            // GetCost gives 1, so a unit with 0 AP fails the check below.
            int neededAP = GetCost(unit);

            if (neededAP > unit.AP)
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            Weapon weapon = unit.GetCurrentWeapon();

            // A unit with no weapon, or a weapon that needs no ammo, cannot reload. The AP check
            // above runs first, and no AP is taken on any failure.
            if (weapon == null || !weapon.AmmoRequired)
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            bool weaponReloaded = weapon.Reload();

            if (!weaponReloaded)
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            unit.AP -= neededAP;

            results.Add(new WeaponReloadedEvent(unit));

            return results;
        }

    }
}
