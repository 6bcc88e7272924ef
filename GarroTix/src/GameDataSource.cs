/*
 * Maps storage data names to XML files on disk, adding .xml. A name containing a slash lies under
 * LevelStorage.filePath, and any other name under DataPath. For example, "Units" becomes
 * Assets/Resources/Data/Units.xml.
 */
using System.IO;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix
{
    /// <summary>
    /// The game's data files: "name" is Assets/Resources/Data/name.xml, and a level's
    /// "campaign/Level_name" lies under LevelStorage.filePath.
    /// </summary>
    public class GameDataSource : IDataSource
    {
        public static readonly string DataPath = "Assets/Resources/Data";

        private static string GetPath(string name)
        {
            return (name.Contains("/") ? LevelStorage.filePath : DataPath) + "/" + name + ".xml";
        }

        public string LoadData(string name)
        {
            string path = GetPath(name);
            // A missing file yields "" rather than an exception, as IDataSource requires.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void SaveData(string name, string data)
        {
            string path = GetPath(name);
            // Missing folders are created first, so the first save into a new campaign folder
            // succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data);
        }
    }
}
