namespace Lorvolin.Bus.AdminConsole.AcCommon
{
    /// <summary>
    /// The header in front of the body of a .cif file.
    /// </summary>
    public static class FileHeader
    {
        /// <summary>
        /// The header's length in bytes: 4 identifier bytes, major, minor, then 4 checksum bytes.
        /// It equals AuthenticationDataClass.HeaderIndex.HeaderSize, where the body begins.
        /// </summary>
        public const int HeaderSize = 10;
    }
}
