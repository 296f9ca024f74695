/*
 * Sets credentials in a folder's credentials file from the command line, then prints every entry.
 * The arguments are FOLDER followed by zero or more ENTRY USER PASSWORD triples. The folder
 * becomes SharedInstance.AppDataPath, and an existing file there is loaded. Each triple's entry is
 * found by reflection and overwritten, and the file is saved only when at least one triple was
 * given. An unknown entry name stops with the usage text before anything is saved.
 */
using System;
using System.Reflection;
using Lorvolin.Bus.AdminConsole.AcCommon;
using Lorvolin.Bus.AdminConsole.AcForms;

namespace Lorvolin.Bus.AdminConsole.Example
{
    /// <summary>
    /// Loads the credentials file of FOLDER, sets the entries given, saves, and prints them all.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Entries = { "PSSCT", "Camera", "HCM", "Recorder", "RecNX", "Others", "ExtKeyIssue" };

        public static int Main(string[] args)
        {
            // Accepts exactly 1 + 3k arguments: with 4 arguments (4 - 1) % 3 is 0, while 3
            // arguments leave a remainder of 2 and are refused.
            if (args.Length == 0 || (args.Length - 1) % 3 != 0)
            {
                return Usage();
            }
            string folder = args[0];
            SharedInstance.AppDataPath = folder;
            AuthenticationDataClass auth = new AuthenticationDataClass();

            AuthenticationDataClass.BootAdminFileType fileType = auth.ExistFile(folder);
            Console.WriteLine($"ExistFile: {fileType}");
            if (fileType != AuthenticationDataClass.BootAdminFileType.File_BootNotExists)
            {
                Console.WriteLine($"Load: {auth.Load(folder, fileType)}");
            }

            for (int i = 1; i < args.Length; i += 3)
            {
                UserPass entry = GetEntry(auth, args[i]);
                if (entry == null)
                {
                    return Usage();
                }
                entry.User = args[i + 1];
                entry.Password = args[i + 2];
            }
            if (args.Length > 1)
            {
                AuthenticationDataClass.RetCode result = (AuthenticationDataClass.RetCode)auth.Save(folder);
                Console.WriteLine(result == AuthenticationDataClass.RetCode.Ok ? $"Save: {result}" : $"Save: {result} {auth.LastErrText}");
            }

            foreach (string name in Entries)
            {
                UserPass entry = GetEntry(auth, name);
                Console.WriteLine($"{name}: {entry.User} / {entry.Password}");
            }
            return 0;
        }

        private static UserPass GetEntry(AuthenticationDataClass auth, string name)
        {
            // GetProperty matches only public instance properties and is case-sensitive, so
            // "camera" is rejected; a name that is missing or not of type UserPass gives null.
            PropertyInfo property = typeof(AuthenticationDataClass).GetProperty(name);
            return property?.PropertyType == typeof(UserPass) ? (UserPass)property.GetValue(auth) : null;
        }

        private static int Usage()
        {
            Console.WriteLine("usage: dotnet run --project example -- FOLDER [ENTRY USER PASSWORD]...  (ENTRY: " + string.Join(", ", Entries) + ")");
            return 1;
        }
    }
}
