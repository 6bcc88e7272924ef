using System;
using System.IO;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroTix.Tests
{
    /// <summary>
    /// Runs the game in a temporary copy of GarroTix/Assets (the working directory, as the
    /// editor's project folder is) with the save folder under it, never in the shipped data or
    /// the user's folder.
    /// </summary>
    public static class TestGame
    {
        private static string folder;

        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = Path.Combine(Path.GetTempPath(), "garrotix-tests-" + Guid.NewGuid().ToString("N"));
                    CopyFolder(Path.Combine(ProjectFolder, "Assets"), Path.Combine(folder, "Assets"));
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
                    Directory.SetCurrentDirectory(folder);
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
                }
                return folder;
            }
        }

        /// <summary>
        /// The GarroTix folder of this checkout.
        /// </summary>
        public static string ProjectFolder
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "GarroTix", "Assets")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "GarroTix");
            }
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// A new combat on the shipped level, set up as the program's start does it.
        /// </summary>
        public static GameModel Start()
        {
            string unused = Folder;
            return new GameStarter().Start(GameStarter.DefaultCampaign, GameStarter.DefaultLevel);
        }
    }
}
