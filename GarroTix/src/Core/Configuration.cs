using System;
using System.Reflection;

namespace GarroTix.Core
{
    /// <summary>
    /// The game's settings.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Folder under Resources that holds the game's data files.
        /// </summary>
        public static readonly string RESOURCE_BASE_PATH = "Data/";
        public static readonly string ACHIEVEMENT_RESOURCE_RELATIVE_PATH = "Achievements";
        public static readonly string UNITGENERATOR_CONFIG_FILE = "UnitGenerator";

        /// <summary>
        /// Class name of the turn controller, in the namespace of TurnController.
        /// </summary>
        public static readonly string TurnControllerType = "InitiativeTurnController";

        /// <summary>
        /// Saves are written (and backed up) in the encrypted .ft form.
        /// </summary>
        public static readonly bool USE_ENCRYPTED_SAVE = true;

        /// <summary>
        /// The statistics keep their message history on disk.
        /// </summary>
        public static readonly bool SaveStatisticsMessages = true;

        /// <summary>
        /// The type of that full name in any loaded assembly, or null.
        /// </summary>
        public static Type GetType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
