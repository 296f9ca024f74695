using System;
using System.IO;

namespace Lorvolin.Bus.AdminConsole.AcCommon
{
    /// <summary>
    /// Values shared across the console.
    /// </summary>
    public static class SharedInstance
    {
        /// <summary>
        /// The folder of the console's data. A migrated BootAdmin.cif is saved here as
        /// BootAdmin2.cif, so a caller that loads from another folder points it there first.
        /// </summary>
        public static string AppDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AdminConsole");
    }
}
