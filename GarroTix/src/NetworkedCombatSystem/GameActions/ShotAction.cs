/*
 * Fires a unit's weapon at a tile and collects the events that result. Execute finds the unit, the
 * target tile and the weapon from stored ids. It rejects the shot when the weapon is missing or
 * empty, or when AP is short. It then turns the unit toward the target and records an AttackEvent
 * before Fire appends its own events to the same list. AP is charged after firing, and an
 * OutOfAmmoEvent follows when the weapon is no longer loaded; nested mode skips the turn check,
 * the AP check and the charge.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// ShotAction defines a unit shot action.
    /// </summary>
    [Serializable]
    public class ShotAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int unitId = -1;
        protected int targetTileId = -1;
        /// <summary>
        /// The weapon is stored by id and found again in the unit's Container, so a weapon that is
        /// no longer there makes the shot illegal.
        /// </summary>
        protected string weaponId = "";

        protected GameUnit unit;

        /// <summary>
        /// Passed unchanged to Fire; the three-argument constructor sets it to false.
        /// </summary>
        protected bool alwaysHit = false;
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //
        protected ShotAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ShotAction() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unit">attacking unit</param>
        /// <param name="targetTile">target tile</param>
        /// <param name="weapon">weapon to use</param>
        public ShotAction(GameUnit unit, GameTileModel targetTile, Weapon weapon) : this(unit, targetTile, weapon, false) { }

        public ShotAction(GameUnit unit, GameTileModel targetTile, Weapon weapon, bool alwaysHit) : base(unit.OwnerId)
        {
            this.unitId = unit.Id;
            this.targetTileId = targetTile.Id;
            this.weaponId = weapon.Id;
            this.alwaysHit = alwaysHit;
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public static int GetCost(Weapon weapon) { return weapon.APCost; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }
        public GameTileModel Target { get { return model.GetTile(targetTileId); } }
        public string WeaponId { get { return weaponId; } }

        protected Weapon GetWeapon()
        {
            return Unit.Container.GetObject(weaponId) as Weapon;
        }
        //
        ////////////////////////////////////////////////////////////////

        public override List<IResultEvent> Execute()
        {
            unit = Unit;
            GameTileModel target = Target;

            List<IResultEvent> results = new List<IResultEvent>();

            // Returns null rather than an event list when the unit may not act.
            if (!nestedMode && !unit.CanGo())
            {
                return null;
            }

            Weapon weapon = GetWeapon();

            if (weapon == null)
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            if (weapon.IsEmpty())
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            int neededAP = weapon.APCost;

            if (!nestedMode)
            {
                // A weapon whose APCost is 0 or less cannot be fired outside nested mode.
                if (neededAP <= 0 || neededAP > unit.AP)
                {
                    results.Add(new ActionIllegalEvent());
                    return results;
                }
            }

            unit.Direction = unit.GetDirection(target);

            // Added before Fire runs so the attack comes first in the list that Fire appends to.
            results.Add(new AttackEvent(unit, target, weapon, false));

            weapon.Fire(target, alwaysHit, false, results);

            if (!nestedMode)
            {
                unit.AP -= neededAP;
            }

            if (!weapon.IsLoaded())
            {
                results.Add(new OutOfAmmoEvent(unit));
            }

            return results;
        }

    }
}
