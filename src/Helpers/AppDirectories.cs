/*
 * Resolves a SierraStep folder under the per-user application data folder and a Logs folder inside
 * it, and creates both on demand; AppSetup.Initialize calls EnsureCreated before it migrates the
 * database.
 */
using System;
using System.IO;

namespace SierraStep.Helpers
{
    public static class AppDirectories
    {
        /// <summary>
        /// Static initializers run top to bottom, so this field must stay above the two paths built
        /// from it.
        /// </summary>
        private static string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static readonly string AppDataDirectory = Path.Combine(applicationDataPath, "SierraStep");
        public static readonly string LogsDirectory = Path.Combine(AppDataDirectory, "Logs");

        public static void EnsureCreated()
        {
            if (!Directory.Exists(AppDataDirectory))
            {
                Directory.CreateDirectory(AppDataDirectory);
            }

            if (!Directory.Exists(LogsDirectory))
            {
                Directory.CreateDirectory(LogsDirectory);
            }
        }
    }
}
