/*
 * Tests of LevelStorage: opening a shipped level as the editor does, saving it under a new name
 * and reading it back the same, listing campaigns, creating a missing camera node, and resizing a
 * model's grid. OpenInEditor runs LoadData, UpdateModel, LoadUnitsForEditor and LoadLevelObjects
 * in that order on a model already set as Combat.Model. Describe flattens grid size, camera start
 * values, every tile, unit and level object into one string, so two models compare with a single
 * equality.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;

namespace GarroTix.Tests
{
    public class LevelTests
    {
        private static LevelStorage Levels
        {
            get { return LevelStorage.Instance; }
        }

        /// <summary>
        /// A level of the shipped campaign opened as the editor opens it.
        /// </summary>
        private static GameModel OpenInEditor(string level)
        {
            GameModel model = new GameModel();
            Combat.Model = model;
            // The assertion makes a missing or unreadable level fail here, before the steps that
            // read what LoadData loaded.
            Assert.True(Levels.LoadData(GameStarter.DefaultCampaign, level));
            Levels.UpdateModel(model);
            Levels.LoadUnitsForEditor(model);
            Levels.LoadLevelObjects(model, true);
            return model;
        }

        /// <summary>
        /// Each tile line holds its busy flag, walls, metadata codes, extra AP and unit id. Each
        /// unit line holds its tile, class, name, owner, faction and direction.
        /// </summary>
        private static string Describe(GameModel model)
        {
            List<string> lines = new List<string>();
            lines.Add(model.Grid.M + "x" + model.Grid.N + " zoom " + model.StartZoom + " rot " + model.StartHorRotation + "_" + model.StartVertRotation + " " + model.DefaultRotation);
            foreach (GameTileModel t in model.Grid.Tiles)
                lines.Add(t.Id + " " + t.Busy + " " + string.Join(",", t.Walls.Select(w => w.ToSerializedString()))
                    + " " + string.Join(",", t.Meta.FullMetaObjectsList.Select(m => m.Code)) + " " + t.GetExtraAP() + " " + t.UnitId);
            foreach (GameUnit u in model.Units)
                lines.Add(u.Id + " " + u.SafeTileId + " " + u.Class + " " + u.Name + " " + u.OwnerId + " " + u.Faction + " " + u.Direction);
            foreach (LevelObject o in model.LevelObjects)
                lines.Add(o.GetType().Name + " " + string.Join(",", o.GetAttributes().Cast<DictionaryEntry>().Select(e => e.Key + "=" + e.Value).OrderBy(s => s)));
            return string.Join("\n", lines);
        }

        [Fact]
        public void TheEditorSavesALevelThatLoadsBackTheSame()
        {
            TestGame.Start();
            GameModel model = OpenInEditor(GameStarter.DefaultLevel);

            // Walls in the Type_Direction form, in the old true/false form, cover and tile metadata.
            Assert.Equal(TileWallType.Solid, model.GetTile(27).Walls[1].WallType);
            Assert.Equal(TileWallType.LowCover, model.GetTile(17).Walls[2].WallType);
            Assert.Equal(TileWallType.HighCover, model.GetTile(46).Walls[0].WallType);
            // The wall strings follow wall index order, North, East, South, West.
            Assert.Equal(new[] { "None_North", "None_East", "Solid_South", "Solid_West" }, model.GetTile(56).Walls.Select(w => w.ToSerializedString()));
            // Tile 42's extra AP of 2 comes from its TerrainCostMetadata. Tile 41, which has none,
            // gives 0.
            Assert.Equal(2, model.GetTile(42).Meta.FindMetaObject<TerrainCostMetadata>().ExtraAP);
            Assert.Equal(2, model.GetTile(42).GetExtraAP());
            Assert.Equal(0, model.GetTile(41).GetExtraAP());
            Assert.Equal(new float[] { 10, 30, 45 }, new[] { model.StartZoom, model.StartHorRotation, model.StartVertRotation });
            Assert.False(model.DefaultRotation);
            // Units keep the order of the level data, and the first one stands on tile 9 as the
            // same object.
            Assert.Equal(new[] { 9, 49, 14, 54 }, model.Units.Select(u => u.Id));
            Assert.Same(model.Units[0], model.GetTile(9).Unit);
            Assert.Equal(27, model.GetLevelObject<Door>(27).TileId);
            Assert.False(model.GetTile(0).IsFree());

            Dictionary<CameraPositionType, CameraData> cameras = new Dictionary<CameraPositionType, CameraData>();
            // LoadCameraData fills the dictionary from the loaded level. The test expects the
            // Other camera to be empty, so no cameraPad node is written below.
            Levels.LoadCameraData(cameras);
            Assert.True(cameras[CameraPositionType.Other].IsEmpty());
            // StoryId is set before SaveLevel.
            model.StoryId = GameStarter.DefaultCampaign;
            Levels.SaveLevel(model, cameras);
            Levels.SaveFinishConditions(new Dictionary<string, bool> { { "KillAll", true }, { "Escape", false } });
            // The file read below is Level_Copy.xml in the Skirmish folder under
            // LevelStorage.filePath.
            Levels.SaveData(GameStarter.DefaultCampaign, "Copy");

            XmlDocument saved = new XmlDocument();
            saved.Load(LevelStorage.filePath + "/Skirmish/Level_Copy.xml");
            // Only conditions set to true are written, each as an empty element, so Escape is
            // absent.
            Assert.Equal("<finish><KillAll /></finish>", saved.SelectSingleNode("//level/finish").OuterXml);
            Assert.Null(saved.SelectSingleNode("//cameraPad"));
            // The saved copy, opened the same way, must describe identically in every tile, unit
            // and level object.
            Assert.Equal(Describe(model), Describe(OpenInEditor("Copy")));
            // The saved copy plays as the shipped level, with the same named units.
            string[] names = TestGame.Start().Units.Select(u => u.Name).ToArray();
            // The shipped level's four units have distinct, non-empty names. The copy started
            // through GameStarter must give the same names in the same order.
            Assert.Equal(4, names.Distinct().Count(n => n != ""));
            Assert.Equal(names, new GameStarter().Start(GameStarter.DefaultCampaign, "Copy").Units.Select(u => u.Name));
        }

        [Fact]
        public void TheShippedCampaignIsListedAndAMissingCameraNodeIsCreated()
        {
            TestGame.Start();
            Assert.Contains("Warehouse", Levels.GetExistingCampaignLevels()["Skirmish"]);

            // The iPhone camera node's zoom attribute matches the start zoom of 10 checked in the
            // previous test.
            Assert.Equal("10", Levels.GetCameraNodeIPhone().Attributes["zoom"].Value);
            // The test expects GetCameraNodeIPad to add a cameraPad child to the level node when
            // none exists, and to return that same node on the next call rather than adding a
            // second.
            XmlNode pad = Levels.GetCameraNodeIPad();
            Assert.Equal("level", pad.ParentNode.Name);
            Assert.Equal("cameraPad", pad.Name);
            Assert.Same(pad, Levels.GetCameraNodeIPad());
        }

        [Fact]
        public void ResizeGridKeepsWhatFitsAndDropsTheRest()
        {
            GameModel model = TestGame.Start();
            // Resizing the 64-tile, 8-wide grid to 6x7 keeps whatever still fits at the same (i,
            // j) and renumbers it as i*7 + j. Old tile 14 at (1,6) becomes 13 and door tile 27 at
            // (3,3) becomes 24. Units in rows 6 and 7 are dropped, which is why unit 2 is gone.
            model.ResizeGrid(6, 7);

            Assert.Equal(42, model.Grid.Tiles.Count);
            Assert.Equal(new[] { 8, 13 }, model.Units.Select(u => u.SafeTileId));
            Assert.Same(model.GetUnit(3), model.GetTile(1, 6).Unit);
            Assert.Null(model.GetUnit(2));
            Assert.Equal(new[] { 24, 0 }, model.LevelObjects.Cast<LevelObject>().Select(o => o.TileId));
            // Walls and metadata move with their tiles: old tile 46 at (5,6) keeps its high cover,
            // and old tile 42 at (5,2) keeps its extra AP of 2.
            Assert.Equal(TileWallType.Solid, model.GetTile(3, 3).Walls[1].WallType);
            Assert.Equal(TileWallType.HighCover, model.GetTile(5, 6).Walls[0].WallType);
            Assert.True(model.GetTile(0).Busy);
            Assert.Equal(2, model.GetTile(5, 2).GetExtraAP());
            Assert.NotNull(model.GetTile(5, 2).Meta.FindMetaObject<TerrainCostMetadata>());
        }
    }
}
