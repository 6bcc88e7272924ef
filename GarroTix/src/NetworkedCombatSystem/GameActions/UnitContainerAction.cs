/*
 * Lets a unit open a level object and swap container contents with it. Execute asks the model for
 * a usable object from the unit, the direction toward the tile and the tile id, then checks CanGo,
 * the AP cost, presence and lock. On success it unlocks the object, charges AP, turns the unit and
 * loads both given containers into the unit and the object. Failures add an illegal or locked
 * event, and null means the unit cannot act. The unit and tile constructor leaves both containers
 * unset, so Execute then passes null to both load calls.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class UnitContainerAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected ObjectContainer unitContainer;
        protected ObjectContainer levelContainer;
        protected int tileId = -1;
        /// <summary>
        /// Set by both non-empty constructors, so Unit normally resolves through the model by id.
        /// The fallback to unitContainer.Holder only runs while this stays -1, as after the
        /// parameterless constructor.
        /// </summary>
        protected int unitId = -1;

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected UnitContainerAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public UnitContainerAction() { }

        /// <summary>
        /// The owner comes from the unit that holds unitContainer.
        /// </summary>
        public UnitContainerAction(ObjectContainer unitContainer, ObjectContainer levelContainer, int tileId) : base(unitContainer.GetUnit().OwnerId)
        {
            this.unitContainer = unitContainer;
            this.levelContainer = levelContainer;
            this.tileId = tileId;
            // The id is stored as well as the container, so Unit resolves through the model rather
            // than through the container's holder.
            unitId = unitContainer.GetUnit().Id;
        }
        public UnitContainerAction(GameUnit unit, int tileId) : base (unit.OwnerId)
        {
            unitId = unit.Id; 
            this.tileId = tileId;
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public GameUnit Unit { get { return (unitId != -1) ? Combat.Model.GetUnit(unitId) : (unitContainer.Holder as GameUnit);  } }
        public GameTileModel Tile { get { return Combat.Model.GetTile(tileId); } }

        //
        ////////////////////////////////////////////////////////////////

        public override List<IResultEvent> Execute()
        {

            GameModel model = this.model;
            GameUnit unit = Unit;
            List<IResultEvent> results = new List<IResultEvent>();

            // The level object is looked up before CanGo is checked; with none to use the action is
            // illegal.
            LevelObject lo = model.GetUsableLevelObject(unit, unit.GetDirection(model.GetTile(tileId)), tileId);

            // The level object lookup above runs even when this check fails and null is returned.
            if (unit.CanGo())
            {
                // The cost comes from LevelObjectAction, so opening through this action costs the
                // same AP as a plain object use.
                int neededAP = LevelObjectAction.GetCost(unit);

                // A missing object and too little AP give the same illegal event, and nothing on
                // the unit or the object changes.
                if (neededAP > unit.AP || lo == null)
                {
                    results.Add(new ActionIllegalEvent());
                }
                else
                {
                    // A locked object returns the locked event without taking any AP.
                    if (!lo.CanBeOpened(unit))
                    {
                        results.Add(new ObjectLockedEvent(unit, lo, lo.KeyId));
                        return results;
                    }

                    // Once CanBeOpened has passed there is no later failure path, so unlocking,
                    // the AP charge and both container loads happen together.
                    lo.Unlock(unit);
                    unit.AP -= neededAP;

                    //Turn towards given object
                    unit.Direction = unit.GetDirection(Tile);

                    // The unit's container and the object's container are both replaced with the
                    // given contents.
                    unit.LoadContainer(unitContainer);
                    lo.LoadObjectContainer(levelContainer);

                    results.Add(new ObjectUsedEvent(unit, lo));
                }

                // Holds either the single illegal event or the used event.
                return results;
            }
            // null means the unit cannot act right now.
            return null;
        }

    }
}
