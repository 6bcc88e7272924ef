/*
 * Tests of level data: per-tile metadata filtered by the model's active layers and by single
 * placement, the object and unit storages that hand out copies of loaded templates, and the unit
 * generator's names and icons. Each test first calls TestGame.Start so the singletons read the
 * shared test data. Failed storage lookups are expected to throw exactly System.Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;

namespace GarroTix.Tests
{
    public class LevelDataTests
    {
        /// <summary>
        /// Metadata that reports MultiplePlacement as false, used to test the limit on placing it
        /// twice.
        /// </summary>
        private class SingleMeta : BaseTileMetadata
        {
            public override bool MultiplePlacement { get { return false; } }
        }

        [Fact]
        public void MetaObjectsFollowTheActiveLayersAndSinglePlacement()
        {
            GameModel model = TestGame.Start();
            MetaObjectsContainer meta = model.GetTile(41).Meta;
            TerrainCostMetadata plain = new TerrainCostMetadata();
            TerrainCostMetadata night = new TerrainCostMetadata();
            // Only the default layer counts until "Night" is switched on in model.Layers. Both
            // adds must also set the object's Tile to the container's tile, as checked below.
            meta.AddMetaObject(plain, GameModel.DefaultLayer);
            meta.AddMetaObject(night, "Night");

            Assert.Same(model.GetTile(41), night.Tile);
            Assert.Equal(new[] { plain }, meta.MetaObjects);
            // A layer that holds nothing gives null rather than throwing.
            Assert.Null(meta.FindMetaObject<TerrainCostMetadata>("Other"));
            model.Layers["Night"] = true;
            Assert.Equal(new[] { plain, night }, meta.FindMetaObjects<TerrainCostMetadata>());
            Assert.Same(night, meta.FindMetaObject<TerrainCostMetadata>("Night"));
            model.Layers["Night"] = false;
            // Strip runs with "Night" switched off again. The test expects it to drop the night
            // object from the full list and keep only the default-layer one.
            meta.Strip();
            Assert.Equal(new BaseTileMetadata[] { plain }, meta.FullMetaObjectsList);

            SingleMeta first = new SingleMeta();
            // A second SingleMeta in the same layer is refused and one in another layer is kept,
            // giving two in all. The first one added stays the one found.
            meta.AddMetaObject(first, "Night");
            meta.AddMetaObject(new SingleMeta(), "Night");
            meta.AddMetaObject(new SingleMeta(), GameModel.DefaultLayer);
            Assert.Equal(2, meta.FullMetaObjectsList.OfType<SingleMeta>().Count());
            Assert.Same(first, meta.FindMetaObject<SingleMeta>("Night"));
        }

        [Fact]
        public void StoragesCopyTheirTemplatesAndRefuseUnknownIds()
        {
            TestGame.Start();
            LevelObjectsStorage objects = LevelObjectsStorage.Instance;
            LevelObject door = objects.Create("Door");
            LevelObject alarm = objects.Create("ControlSwitch");

            Assert.IsType<Door>(door);
            // Create returns a new object, not the template stored in ObjectInstances. Changing
            // this copy's Priority therefore leaves the next copy at 1.
            Assert.NotSame(objects.ObjectInstances["Door"], door);
            Assert.Equal(new object[] { "Door", "Door", 1, false }, new object[] { door.Id, door.PrefabName, door.Priority, door.Block });
            // A stored object's prefab name can differ from its id: "ControlSwitch" uses prefab
            // "Switch".
            Assert.Equal(new object[] { "Switch", 2, true }, new object[] { alarm.PrefabName, alarm.Priority, alarm.Block });
            Assert.IsType<DeadBodyObject>(objects.Create("DeadBody"));
            door.Priority = 9;
            Assert.Equal(1, objects.Create("Door").Priority);
            // Assert.Throws needs exactly Exception, not a subclass, for an id the storage does
            // not hold.
            Assert.Throws<Exception>(() => objects.Create("Crate"));

            Assert.Equal(new[] { "Rifleman_A", "Rifleman_B" }, UnitsStorage.Instance.GetUnitInstance("Rifleman").Prefabs);
            Assert.Equal(1.5f, UnitsStorage.Instance.GetUnitInstance("Scout").MovementSpeed);
            Assert.Throws<Exception>(() => UnitsStorage.Instance.GetContainer("Tank"));
        }

        [Fact]
        public void UnitGeneratorGivesAnUnusedNameAndThePlaceholderIcons()
        {
            TestGame.Start();
            UnitGenerator generator = UnitGenerator.Instance;
            List<string> used = new List<string>();
            foreach (string given in new[] { "Jack", "Tom", "Bill" })
                foreach (string surname in new[] { "Miller", "Baker", "Walker" })
                    used.Add(given + " " + surname);
            // All nine name pairs but one are marked as used, so GenerateUnit can only return the
            // one left free.
            used.Remove("Tom Baker");

            Assert.Equal("Tom Baker", generator.GenerateUnit("us", Gender.Male, used));
            // A random female icon for "ru" must be one of the two named. A named icon of the
            // other gender, or a nation with no icons, gives null.
            Assert.Contains(generator.GetRandomUnitIcon("ru", Gender.Female).name, new[] { "ru_f1", "ru_f2" });
            Assert.Equal("us_m2", generator.GetUnitIcon("us", Gender.Male, "us_m2").name);
            Assert.Null(generator.GetUnitIcon("us", Gender.Male, "us_f1"));
            Assert.Null(generator.GetRandomUnitIcon("de", Gender.Male));
        }
    }
}
