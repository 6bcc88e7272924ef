/*
 * Models a weapon carried as a UnitItem: it holds damage, range and ammunition settings, tracks
 * loaded and reserve rounds, and resolves a shot into damage and result events. Fire checks the
 * magazine, spends ammo, picks the final tile (grenades may scatter) and passes it to DoDamage.
 * DoDamage either runs the grenade blast around the impact tile or hits the target plus any sector
 * tiles. Random rolls come from Combat.Random and board state from Combat.Model. Each shot appends
 * its events to the caller's list instead of returning them.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    using GarroTix.NetworkedCombatSystem.Model;

    [Serializable]
    public class Weapon : UnitItem, ISerializable
    {
        protected WeaponSector damageSector;
        protected Dictionary<int, int> shotRanges = new Dictionary<int, int>(); // range -> accuracy
        protected int minDamage = 0;
        protected int maxDamage = 0;
        protected int minRange = 0;

        protected int range = 0;
        protected bool multipleDamage = false;
        protected bool grenadeDamage = false;
        protected bool ammoRequired = false;
        protected double accuracyReduce = 0;
        protected int multipleDamageReduce = 0;
        protected int defaultAmmo = 0;
        protected int ammoPerShot = 0;
        protected int slotSize = 0;
        protected int apCost = 0;
        protected double usageProbability = 0;
        protected int ammoInReserve = 0;
        /// <summary>
        /// loadedAmmo is what is in the weapon and usable for Fire; ammoInReserve is carried spare
        /// ammo. Reload and Unload move rounds between the two without changing their sum.
        /// </summary>
        protected int loadedAmmo = 0;
        protected bool runAway = false;
        protected double stunProbability = 0; // 0..1

        #region constructor

        public Weapon()
        {
        }

        protected Weapon(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
        #region Grid labels to allow things

        /// <summary>
        /// Static, so it is shared by every weapon; while it is non-empty, grenade throws never
        /// scatter and the thrower is handled by a separate self-damage step instead of the blast
        /// loop.
        /// </summary>
        public static string allowedTileLabel = "";

        #endregion

        public static readonly string Any = "Weapon";

        #region properties

        public int APCost { get { return apCost; } set { apCost = value; } }

        public double AccuracyReduce { get { return accuracyReduce; } set { accuracyReduce = value; } }

        public double UsageProbability { get { return usageProbability; } set { usageProbability = value; } }

        public bool AmmoRequired { get { return ammoRequired; } set { ammoRequired = value; } }

        public WeaponSector DamageSector { get { return damageSector; } set { damageSector = value; } }

        public int DefaultAmmo { get { return defaultAmmo; } set { defaultAmmo = value; } }

        public int AmmoPerShot { get { return ammoPerShot; } set { ammoPerShot = value; } }

        public int MaxDamage { get { return maxDamage; } set { maxDamage = value; } }

        public int MinDamage { get { return minDamage; } set { minDamage = value; } }

        public int MultipleDamageReduce { get { return multipleDamageReduce; } set { multipleDamageReduce = value; } }

        public int Range { get { return range; } set { range = value; } }

        public int MinRange { get { return minRange; } set { minRange = value; } }

        public bool RunAway { get { return runAway; } set { runAway = value; } }

        public int SlotSize { get { return slotSize; } set { slotSize = value; } }

        public double StunProbability { get { return stunProbability; } set { stunProbability = value; } }

        public int LoadedAmmo { get { return loadedAmmo; } }

        public int AmmoInReserve { get { return ammoInReserve; } }

        public bool MultipleDamage { get { return multipleDamage; } set { multipleDamage = value; } }

        public bool GrenadeDamage { get { return grenadeDamage; } set { grenadeDamage = value; } }

        /// <summary>
        /// True when the sector has any width; a WeaponSector with angle 0 gives 0 for both bounds
        /// and so no sector damage.
        /// </summary>
        public bool DamageInSector  {  get { return DamageSector.MinAngle > 0 || DamageSector.MaxAngle > 0; } }
        #endregion

        #region shooting

        /// <summary>
        /// Fills the magazine from reserve up to the slot size. With slot 6, loaded 2 and reserve
        /// 3, it moves min(4, 3) = 3, leaving 5 loaded and 0 in reserve. It returns true whenever
        /// the magazine was not full, even if the reserve was empty and nothing moved.
        /// </summary>
        public bool Reload()
        {
            int modifiedSlotSize = GetModifiedSlotSize();
            if (loadedAmmo < modifiedSlotSize)
            {
                int toMove = modifiedSlotSize - loadedAmmo;
                int transfer = Math.Min(toMove, ammoInReserve);
                loadedAmmo += transfer;
                ammoInReserve -= transfer;
                return true;
            }

            return false;
        }

        public int GetModifiedRange()
        {
            return range;
        }

        public int GetModifiedSlotSize()
        {
            return slotSize;
        }

        public void Unload()
        {
            Unload(loadedAmmo);
        }

        /// <summary>
        /// A count larger than what is loaded is ignored entirely rather than clamped.
        /// </summary>
        public void Unload(int count)
        {
            if (count <= loadedAmmo)
            {
                loadedAmmo -= count;
                ammoInReserve += count;
            }
        }

        public bool IsFullyLoaded()
        {
            if (!AmmoRequired)
                return true;

            return loadedAmmo >= GetModifiedSlotSize();
        }

        /// <summary>
        /// Unlike IsLoaded, this also counts reserve ammo, so a weapon with an empty magazine but
        /// spare rounds is not empty. Weapons that need no ammo are never empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (!AmmoRequired)
                return false;

            return GetAmmoCount() == 0;
        }

        public bool IsLoaded()
        {
            if (!AmmoRequired)
                return true;

            return loadedAmmo > 0;
        }

        public int GetAmmoCount()
        {
            return ammoInReserve + loadedAmmo;
        }

        public string GetAmmoCountString()
        {
            return loadedAmmo + " [" + ammoInReserve + "]";
        }

        /// <summary>
        /// Shows the default load as magazine plus remainder; slot 6 with default 18 gives "6
        /// [12]".
        /// </summary>
        public string GetDefaultAmmoCountString()
        {
            return slotSize + " [" + (defaultAmmo - slotSize) + "]";
        }

        /// <summary>
        /// Unloading first pools all rounds in reserve, so the Reload that follows refills the
        /// magazine from the combined total.
        /// </summary>
        public void AddAmmo(int c)
        {
            Unload();
            ammoInReserve += c;
            Reload();
        }

        /// <summary>
        /// After clearing, the magazine ends with min(slot size, defaultAmmo) and the rest goes to
        /// reserve.
        /// </summary>
        public void ResetAmmo()
        {
            RemoveAllAmmo();
            AddAmmo(defaultAmmo);
        }

        public void RemoveAllAmmo()
        {
            Unload();
            ammoInReserve = 0;
        }

        public string GetDamageString()
        {
            return "" + minDamage + " - " + maxDamage;
        }

        /// <summary>
        /// A grenade is consumed whole by leaving its container. Other weapons lose ammoPerShot,
        /// clamped at zero. Nothing is spent while the model's InfiniteAmmo is set.
        /// </summary>
        protected void UseAmmo()
        {
            if (!AmmoRequired || Combat.Model.InfiniteAmmo)
                return;

            if (!GrenadeDamage)
            {
                loadedAmmo -= ammoPerShot;
                if (loadedAmmo < 0)
                    loadedAmmo = 0;
            }
            else
            {
                container.Remove(this);
            }
        }

        /// <summary>
        /// Returns false without spending anything when the magazine is empty; weapons that need no
        /// ammo always count as loaded.
        /// </summary>
        public bool Fire(GameTileModel target, bool alwaysHit, bool counterAttackMode, List<IResultEvent> resultEvents)
        {
            if (!IsLoaded())
                return false;

            // Ammo is spent before the target is resolved, so a shot that misses everything still
            // costs its rounds.
            UseAmmo();

            ArrayList availableTiles = GetAvailableTiles();
            // alwaysHit skips grenade scatter here and, for non-grenade weapons, also skips the
            // per-unit dodge roll in DoDamage.
            GameTileModel targetTile = alwaysHit ? target : GetTargetTile(target, availableTiles);

            DoDamage(targetTile, alwaysHit, counterAttackMode, resultEvents);

            return true;
        }

        protected GameTileModel GetTargetTile(GameTileModel wantedTile, ArrayList availableTiles)
        {
            if (grenadeDamage)
            {
                return GetTargetTileGrenade(wantedTile, availableTiles);
            }
            return wantedTile;
        }

        protected GameTileModel GetTargetTileGrenade(GameTileModel wantedTile, ArrayList availableTiles)
        {
            GameUnit unit = GetUnit();

            // The throw lands on the wanted tile when the roll is below the distance-based hit
            // chance from the thrower's tile; otherwise it scatters via FindMissedTile.
            double d = Combat.Random.NextDouble();
            double a = GetHitChance(unit.SafeTile, wantedTile);

            if (d < a)
            {
                // Unit 'unit' gave a nade!
                return wantedTile;
            }
            else
            {
                // Unit 'unit' trowed a grenade, but it went too far/short.
                return FindMissedTile(wantedTile, availableTiles);
            }
        }

        /// <summary>
        /// Lists tiles holding an active enemy within range that the unit has a line of fire to;
        /// grenades use their own target rules.
        /// </summary>
        public override ArrayList GetAvailableTiles()
        {
            if (grenadeDamage)
                return GetAvailableTilesGrenade();

            GameUnit unit = GetUnit();
            GameModel model = Combat.Model;

            int range = GetModifiedRange();
            bool adjacentOnly = false;
            // Melee range 1 searches range 2 but keeps only tiles at distance 1 or diagonal
            // corners, so diagonal neighbours are reachable even when the real-range measure puts
            // them beyond 1.
            if (this.range == 1)
            {
                range = 2;
                adjacentOnly = true;
            }

            ArrayList tiles = model.GetTilesInRealRange(unit.SafeTile, range);
            ArrayList availableTiles = new ArrayList();
            foreach (GameTileModel tile in tiles)
            {
                GameTileModel thisTile = unit.SafeTile;
                bool filterTile = !adjacentOnly || ((tile.Distance(thisTile) == 1) || (tile.IsCorner(thisTile)));

                if (filterTile && !tile.IsEmpty() && tile.Unit.IsEnemy(unit)
                         && tile.Unit.Active && WeaponHelper.IsShotPossible(unit, tile))
                    availableTiles.Add(tile);
            }

            return availableTiles;
        }

        /// <summary>
        /// Grenades can target any non-Busy tile within a fixed radius of 10 that the thrower can
        /// shoot at, occupied or not.
        /// </summary>
        public ArrayList GetAvailableTilesGrenade()
        {
            GameUnit unit = GetUnit();
            GameModel model = Combat.Model;

            int range = 10;
            ArrayList tiles = model.GetTilesInRealRange(unit.SafeTile, range);
            ArrayList availableTiles = new ArrayList();
            foreach (GameTileModel tile in tiles)
            {
                if (!tile.Busy && WeaponHelper.IsShotPossible(unit, tile))
                    availableTiles.Add(tile);
            }

            return availableTiles;
        }

        /// <summary>
        /// Picks a random tile within 2 of the intended one from the set the thrower could have
        /// targeted; if none qualify, the intended tile is used.
        /// </summary>
        protected GameTileModel FindMissedTile(GameTileModel targetTile, ArrayList availableTiles)
        {
            // if networked weapon label exists and it is applicant for damage - no random miss of grande shot            
            if (allowedTileLabel != "")
            {
                return targetTile;
            }

            int r = 2;

            GameModel model = Combat.Model;
            TileModel[] tiles = model.Grid.FindTilesInRange(targetTile, r);
            ArrayList nearbyTiles = new ArrayList();

            foreach (GameTileModel tile in tiles)
            {
                if (availableTiles.Contains(tile))
                    nearbyTiles.Add(tile);
            }

            if (nearbyTiles.Count == 0)
                return targetTile;

            return nearbyTiles[Combat.Random.Next(nearbyTiles.Count)] as GameTileModel;
        }

        /// <summary>
        /// Chance falls linearly by AccuracyReduce per tile beyond the first: with 0.1 and distance
        /// 4 it is 1 - 0.1 * 3 = 0.7; adjacent shots get 1.0. The value is not clamped, so large
        /// distances can go below 0.
        /// </summary>
        public double GetHitChance(GameTileModel tile, GameTileModel targetTile)
        {
            int distance = tile.Distance(targetTile);
            return 1.0 - this.AccuracyReduce * (distance - 1);
        }

        /// <summary>
        /// Returns an empty list unless the weapon does multiple damage and has a nonzero sector,
        /// in which case DoDamage hits only the target tile.
        /// </summary>
        protected ArrayList GetDamageSectorTiles(GameModel model, GameTileModel tile, GameTileModel targetTile)
        {
            ArrayList tiles = new ArrayList();
            if (this.MultipleDamage && this.DamageInSector)
            {
                int range = GetModifiedRange();
                // The sector is centred on the shooter-to-target angle, with MinAngle and MaxAngle
                // as offsets from it, reaching out to the weapon's range.
                double startAngle = tile.GetAngleTo(targetTile);
                var insideTiles = tile.GetTilesInSector(model, this.damageSector.MinAngle, this.damageSector.MaxAngle, range, startAngle);

                // Yep, ignore invisible units in sector damage.
                bool filterInactive = true;

                tiles = FilterTiles(insideTiles, filterInactive);
            }

            return tiles;
        }

        public ArrayList GetOpportunitySectorTiles()
        {
            return GetOpportunitySectorTiles(GetUnit().Direction);
        }

        /// <summary>
        /// Same sector shape as for a shot, but centred on the given facing direction rather than
        /// on a target.
        /// </summary>
        public ArrayList GetOpportunitySectorTiles(UnitDirections dir)
        {
            GameUnit unit = GetUnit();
            GameModel model = Combat.Model;
            ArrayList tiles = unit.SafeTile.GetTilesInSector(model, damageSector.MinAngle, damageSector.MaxAngle, GetModifiedRange(), dir);

            // Yep, ignore invisible units in sector damage.
            bool filterInactive = true;
            return FilterTiles(tiles, filterInactive);
        }

        /// <summary>
        /// Empty tiles are kept when a shot to them is possible; filterInactive drops only tiles
        /// whose unit is inactive.
        /// </summary>
        public ArrayList FilterTiles(ArrayList tiles, bool filterInactive)
        {
            GameUnit unit = GetUnit();
            ArrayList filteredTiles = new ArrayList();
            foreach (GameTileModel ctile in tiles)
            {
                if (filterInactive && !ctile.IsEmpty() && !ctile.Unit.Active)
                    continue;

                if (WeaponHelper.IsShotPossible(unit, ctile))
                    filteredTiles.Add(ctile);
            }
            return filteredTiles;
        }

        /// <summary>
        /// Next(100) &lt; 15 gives a 15-in-100 chance of a critical.
        /// </summary>
        protected bool IsCriticalDamage()
        {
            int critChance = 15;
            return Combat.Random.Next(100) < critChance ? true : false;
        }

        protected int GetDamage()
        {
            return Combat.Random.Next(MinDamage, MaxDamage);
        }

        /// <summary>
        /// Resolves a grenade at the impact tile: every unit within the weapon's range of it can
        /// take damage, including the thrower and allies. Grenade and explosion events come first,
        /// then any events from Hit and ProcessDeath, then the summary events.
        /// </summary>
        protected virtual void DoDamageGrenade(GameTileModel tile, List<IResultEvent> resultEvents)
        {
            GameUnit unit = GetUnit();
            GameModel model = Combat.Model;

            ArrayList tiles = model.GetTilesInRealRange(tile, GetModifiedRange());
            resultEvents.Add(new GrenadeEvent(unit, tile, Id));
            resultEvents.Add(new ExplosionEvent(tile, Id));

            var dmgUnits = new ArrayList();
            var dmgUnitsLife = new ArrayList();
            var overallDmg = new ArrayList();
            var overallDmgCritical = new ArrayList();
            var unitsKilled = new ArrayList();
            var unitsDodged = new ArrayList();
            var unitsFail = new ArrayList();
            var unitHeals = new Dictionary<GameUnit, int>();

            foreach (GameTileModel ctile in tiles)
            {
                if (!ctile.IsEmpty())
                {
                    // Units other than on the impact tile are spared when there is no line of fire
                    // between their tile and the impact point.
                    if (ctile != tile && !WeaponHelper.IsShotPossible(ctile, tile))
                        continue;
                    GameUnit cunit = ctile.Unit;

                    // instead of killed - selfharm happened
                    if (allowedTileLabel != "" && cunit == unit)
                        continue;

                    // Each unit in the blast dodges when the roll misses its hit chance from the
                    // thrower.
                    if (!model.AbsoluteAccuracy && Combat.Random.NextDouble() >= GetHitChance(unit.SafeTile, ctile))
                    {
                        unitsDodged.Add(cunit);
                    }
                    else
                    {
                        int dmg = GetDamage();
                        // Damage falls by MultipleDamageReduce per tile beyond the first. With
                        // roll 20 and reduce 5: one tile away gives 20, two gives 15. On the
                        // impact tile, distance 0 makes the term add 5, giving 25.
                        int hit = dmg - (ctile.Distance(tile) - 1) * MultipleDamageReduce;

                        bool isCriticalDamage = IsCriticalDamage();
                        bool isFriendlyFire = cunit.Faction == unit.Faction;
                        // Allies take half damage with integer division (15 becomes 7) and never
                        // crit; crits on others double the hit.
                        if (isFriendlyFire)
                        {
                            hit /= 2;
                            isCriticalDamage = false;
                        }
                        else if (isCriticalDamage)
                        {
                            hit *= 2;
                        }

                        if (hit > 0)
                        {
                            hit = cunit.Hit(hit, unit, resultEvents);
                            dmgUnits.Add(cunit);
                            dmgUnitsLife.Add(cunit.Life);
                            overallDmg.Add(hit);
                            overallDmgCritical.Add(isCriticalDamage);
                            if (cunit.ProcessDeath(resultEvents))
                            {
                                unitsKilled.Add(cunit);
                            }
                        }
                    }
                }
            }

            // The thrower takes a direct Life reduction rolled with bounds 5 and 16, bypassing Hit
            // and ProcessDeath, and is reported in the hit event as non-critical.
            if (allowedTileLabel != "")
            {
                int selfDmg = Combat.Random.Next(5, 15 + 1);
                unit.Life -= selfDmg;
                dmgUnits.Add(unit);
                dmgUnitsLife.Add(unit.Life);
                overallDmg.Add(selfDmg);
                overallDmgCritical.Add(false);
            }


            if (unitsDodged.Count > 0)
                resultEvents.Add(new UnitDodgedEvent(unitsDodged));

            if (dmgUnits.Count > 0)
                resultEvents.Add(new UnitHitEvent(dmgUnits, dmgUnitsLife, overallDmg, overallDmgCritical, unitsFail, unit));

            if (unitsKilled.Count > 0)
                resultEvents.Add(new UnitKilledEvent(unitsKilled, this, unit.Name, tile.Id));

            if (unitHeals.Count > 0)
            {
                foreach (GameUnit tunit in unitHeals.Keys)
                    resultEvents.Add(new UnitHealedEvent(tunit, unitHeals[tunit]));
            }
        }

        /// <summary>
        /// Resolves a non-grenade shot against the target tile and, for sector weapons, every
        /// filtered tile in the cone. Each other unit rolls its own hit chance from the shooter's
        /// tile.
        /// </summary>
        protected virtual void DoDamage(GameTileModel tile, bool alwaysHit, bool counterAttackMode, List<IResultEvent> resultEvents)
        {
            if (grenadeDamage)
            {
                DoDamageGrenade(tile, resultEvents);
                return;
            }

            GameModel model = Combat.Model;
            GameUnit unit = GetUnit();
            GameTileModel thisTile = unit.SafeTile;
            ArrayList tiles = GetDamageSectorTiles(model, thisTile, tile);

            // The target is added explicitly because the sector list is empty for single-target
            // weapons and may not include it otherwise.
            if (!tiles.Contains(tile))
                tiles.Add(tile);

            var dmgUnits = new ArrayList();
            var dmgUnitsLife = new ArrayList();
            var overallDmg = new ArrayList();
            var overallDmgCritical = new ArrayList();
            var unitsKilled = new ArrayList();
            var unitsDodged = new ArrayList();
            var hitchanceDodged = new ArrayList();
            var unitsFail = new ArrayList();
            var criticalHits = new ArrayList();
            var unitHeals = new Dictionary<GameUnit, int>();

            foreach (GameTileModel ctile in tiles)
            {
                if (!ctile.IsEmpty())
                {
                    GameUnit cunit = ctile.Unit;

                    // The shooter is never damaged by its own sector shot.
                    if (cunit == unit)
                        continue;

                    int distance = ctile.Distance(tile);

                    // hitchance for defend checks
                    double d = Combat.Random.NextDouble();
                    double a = GetHitChance(thisTile, ctile);

                    if (!alwaysHit && !model.AbsoluteAccuracy && d >= a)
                    {
                        unitsDodged.Add(cunit);
                    }
                    else
                    {
                        int dmg = GetDamage();

                        bool isCriticalDamage = IsCriticalDamage();
                        bool isFriendlyFire = cunit.Faction == unit.Faction;

                        // Distance here is from the aimed tile, so the target itself takes the
                        // full roll and a unit two tiles off loses 2 * MultipleDamageReduce.
                        int hit = dmg - MultipleDamageReduce * distance;

                        if (isFriendlyFire)
                        {
                            hit /= 2;
                            isCriticalDamage = false;
                        }
                        else if (isCriticalDamage)
                        {
                            hit *= 2;
                        }

                        // Only positive damage is applied, so a roll reduced to 0 or below is
                        // neither applied nor reported as a miss; the value Hit returns is what
                        // gets reported.
                        if (hit > 0)
                        {
                            hit = cunit.Hit(hit, unit, resultEvents);
                            dmgUnits.Add(cunit);
                            dmgUnitsLife.Add(cunit.Life);
                            overallDmg.Add(hit);
                            criticalHits.Add(isCriticalDamage);
                            if (cunit.ProcessDeath(resultEvents))
                            {
                                unitsKilled.Add(cunit);
                            }
                        }
                    }
                }
            }

            if (unitsDodged.Count > 0)
                resultEvents.Add(new UnitMissedEvent(unit, this, unitsDodged));

            if (hitchanceDodged.Count > 0)
                resultEvents.Add(new UnitDodgedEvent(hitchanceDodged));

            if (dmgUnits.Count > 0)
                resultEvents.Add(new UnitHitEvent(dmgUnits, dmgUnitsLife, overallDmg, criticalHits, unitsFail, unit));

            if (unitsKilled.Count > 0)
                resultEvents.Add(new UnitKilledEvent(unitsKilled, this, unit.Name, thisTile.Id));

            if (unitHeals.Count > 0)
            {
                foreach (GameUnit tunit in unitHeals.Keys)
                    resultEvents.Add(new UnitHealedEvent(tunit, unitHeals[tunit]));
            }
        }

        /// <summary>
        /// Returns the list of enumerated keys for shotRange table.
        /// </summary>
        protected List<int> GetSortedShotRangesKeys()
        {
            List<int> keys = new List<int>(shotRanges.Keys);
            keys.Sort();

            return keys;
        }

        /// <summary>
        /// Stores the range-to-accuracy table and derives the limits from it in ascending key
        /// order. range becomes the largest key. minRange becomes the first nonzero key that
        /// follows a zero-accuracy key. For {1:0, 2:0, 3:50, 4:70, 5:0}, minRange is 3 and range is
        /// 5. If the first key already has nonzero accuracy, minRange keeps its previous value.
        /// </summary>
        public void SetShotRanges(Dictionary<int, int> shotRanges)
        {
            this.shotRanges = shotRanges;
            bool lastIsZero = false;
            bool lastIsNonZero = false;

            List<int> keys = GetSortedShotRangesKeys();
            foreach (int key in keys)
            {
                int accuracy = shotRanges[key];

                if (accuracy == 0)
                {
                    lastIsZero = true;
                }
                else if (lastIsZero && !lastIsNonZero)
                {
                    // This is the new minRange!
                    minRange = key;
                    lastIsZero = false;
                    lastIsNonZero = true;
                }
                range = key;
            }
        }
        #endregion
    }
}
