using System;
using System.IO;
using Microsoft.Xna.Framework;
using Fenmevan.Network;

namespace Fenmevan.Utils
{
    /// <summary>
    /// Keeps the last crash report in fenmevan_error.txt in the local folder. The server gets it
    /// after each game start, and the file stays until the player mails it from SupportDialog,
    /// which then deletes it.
    /// </summary>
    public static class ExceptionHelper
    {
        private static string ReportFile => Path.Combine(GameConfig.LocalFolder, "fenmevan_error.txt");

        /// <summary>
        /// Called from the launcher's unhandled-exception handlers; a later crash replaces the
        /// report.
        /// </summary>
        public static void HandleException(Game game, Exception exception)
        {
            Directory.CreateDirectory(GameConfig.LocalFolder);
            File.WriteAllText(ReportFile, $"{DateTime.Now:u} {Utility.GetVersion()}{Environment.NewLine}{exception}");
        }

        /// <summary>
        /// Sends a stored report over the channel; called once the game is ready.
        /// </summary>
        public static void CheckExceptions()
        {
            if (File.Exists(ReportFile))
                Send.CP_ERROR(File.ReadAllText(ReportFile));
        }
    }
}
