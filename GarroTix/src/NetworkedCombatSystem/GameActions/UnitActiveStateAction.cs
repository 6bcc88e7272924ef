/*
 * Applies a set of unit settings to one unit found by id, or to every unit with a given name:
 * active flag, controller, ammo, minimum health and health. Each constructor takes its player id
 * from the turn controller's current player rather than from a unit. Execute collects the targets,
 * skips dead ones and applies each setting. It emits an ActiveStateChangedEvent only when a unit's
 * active flag really changes, and if no event was produced it returns a single ActionOKEvent. A
 * value of -1 for ammo or health leaves that value alone.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class UnitActiveStateAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int targetId = -1;
        protected bool activeState = true;
        /// <summary>
        /// controllerEnabled records whether a controller was given; without it, Execute leaves
        /// each unit's controller as it is. controllerId holds the value as an int behind
        /// Controller.
        /// </summary>
        bool controllerEnabled = false;
        int controllerId = 0;
        int minHealth = 0;
        /// <summary>
        /// For ammo and health, -1 means unchanged, but minHealth has no such marker and is applied
        /// to every target.
        /// </summary>
        int ammo = -1;
        int health = -1;

        protected string tileLabel = "";

        protected string name = "";

        bool lod = true;
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //
        protected UnitActiveStateAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public UnitActiveStateAction() { }

        public UnitActiveStateAction(GameUnit target, bool activeState, UnitControllerType? control, int minHealth, int health, int ammo) : base(Combat.TurnController.GetCurrentPlayer().Id)
        {
            this.targetId = target.Id;
            this.activeState = activeState;
            if (control != null)
            {
                this.Controller = control.Value;
                controllerEnabled = true;
            }
            else
            {
                controllerEnabled = false;
            }
            this.minHealth = minHealth;
            this.ammo = ammo;
            this.health = health;
        }

        public UnitActiveStateAction(bool useName, string name, bool activeState, UnitControllerType? control, int minHealth, int health, int ammo) : base(Combat.TurnController.GetCurrentPlayer().Id)
        {
            this.name = name;
            this.activeState = activeState;
            this.minHealth = minHealth;
            this.ammo = ammo;
            this.health = health;
            if (control != null)
            {
                this.Controller = control.Value;
                controllerEnabled = true;
            }
            else
            {
                controllerEnabled = false;
            }
        }

        public UnitActiveStateAction(string tileLabel, bool activeState, UnitControllerType? control, int minHealth, int health, int ammo) : base(Combat.TurnController.GetCurrentPlayer().Id)
        {
            this.tileLabel = tileLabel;
            this.activeState = activeState;
            this.minHealth = minHealth;
            this.ammo = ammo;
            this.health = health;
            if (control != null)
            {
                this.Controller = control.Value;
                controllerEnabled = true;
            }
            else
            {
                controllerEnabled = false;
            }
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public bool Lod { get { return lod; } set { lod = value; } }
        public UnitControllerType Controller { get { return (UnitControllerType)controllerId; } set { controllerId = (int)value; } }
        public GameUnit Target { get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(targetId); } }
        public string TargetTileLabel { get { return tileLabel; } }
        //
        ////////////////////////////////////////////////////////////////
       
        public override List<IResultEvent> Execute()
        {
            GameModel model = this.model;
            GameUnit target = Target;

            List<IResultEvent> results = new List<IResultEvent>();

            ArrayList targets = new ArrayList();

            // A unit found by id takes precedence. The name search runs only when that lookup
            // gives null, and it matches every unit whose Name equals name exactly, so several
            // units can change at once.
            if (target != null)
            {
                targets.Add(target);
            }
                else
            if (name != "")
            {
                foreach (GameUnit u in model.Units)
                {
                    if (u.Name == name )
                    {
                        targets.Add(u);
                    }
                }
            }

            foreach (GameUnit tgt in targets)
            {
                // Dead units are skipped entirely, so none of the settings reach them.
                if (tgt.IsDead()) continue;

                bool prevActiveState = tgt.Active;
                tgt.Active = activeState;
                // Because the new value is compared with the old one, setting a unit to the state
                // it already has adds no event.
                if (tgt.Active != prevActiveState)
                {
                    results.Add(new ActiveStateChangedEvent(tgt, tgt.Active));
                }

                if (controllerEnabled) tgt.Controller = this.Controller;

                //ammount of ammo changed
                if (ammo > -1)
                {
                    Weapon weapon = tgt.GetCurrentWeapon();
                    if (weapon != null && weapon.AmmoRequired)
                    {
                        weapon.RemoveAllAmmo();
                        weapon.AddAmmo(ammo);
                    }
                }

                // Applied even when minHealth is 0, its default value.
                tgt.SetMinHealth(minHealth);

                //life changed
                if (health > -1)
                {
                    tgt.Life = health;
                }
            }

            // An ActionOKEvent is returned, for example, when only health or ammo was set or when
            // no unit matched.
            if (results.Count == 0)
            {
                results.Add(new ActionOKEvent());
            }

            return results;

        }


    }
}
