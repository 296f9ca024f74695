/*
 * xUnit tests of AuthenticationDataClass's file handling and of AESCryptographyManager. xUnit
 * builds a new instance per test, so each test gets its own temporary folder, which Dispose
 * deletes with its contents. The tests round-trip entries through BootAdmin2.cif and build an old
 * BootAdmin.cif by hand to check its migration, including a failed one. They also cover ExistFile,
 * DeleteFile, refusal of damaged files, save errors, moving body data and the AES and hash
 * helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lorvolin.Bus.AdminConsole.AcCommon;
using Lorvolin.Bus.AdminConsole.AcForms;
using Xunit;
using static Lorvolin.Bus.AdminConsole.AcCommon.AESCryptographyManager;
using static Lorvolin.Bus.AdminConsole.AcForms.AuthenticationDataClass;

namespace Lorvolin.Bus.AdminConsole.Tests
{
    public class AuthenticationDataClassTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("authdata").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static (string, string)[] Entries(AuthenticationDataClass auth)
        {
            // Collects the seven entries in a fixed order as value tuples, so Assert.Equal
            // compares their contents rather than UserPass references.
            return new[] { auth.PSSCT, auth.Camera, auth.HCM, auth.Recorder, auth.RecNX, auth.Others, auth.ExtKeyIssue }
                .Select(entry => (entry.User, entry.Password)).ToArray();
        }

        private static AuthenticationDataClass WithEntries()
        {
            AuthenticationDataClass auth = new AuthenticationDataClass();
            auth.PSSCT.User = "pssct-user";
            auth.PSSCT.Password = "pssct-pass";
            auth.Camera.User = "camera-user";
            auth.Camera.Password = "camera-pass";
            auth.ExtKeyIssue.User = "key-user";
            auth.ExtKeyIssue.Password = "key-pass";
            return auth;
        }

        [Fact]
        public void SaveThenLoadGivesEveryEntryBack()
        {
            AuthenticationDataClass saved = WithEntries();
            Assert.Equal((int)RetCode.Ok, saved.Save(folder));

            byte[] file = File.ReadAllBytes(Path.Combine(folder, FILENAME_2));
            // The first six bytes are the identifier ".cif", major version 1 and minor version 0,
            // and no entry value may appear as plain text anywhere in the file.
            Assert.Equal(Encoding.UTF8.GetBytes(".cif").Concat(new byte[] { 1, 0 }), file.Take(6));
            string text = Encoding.UTF8.GetString(file);
            Assert.DoesNotContain("pssct-user", text);
            Assert.DoesNotContain("camera-user", text);
            Assert.DoesNotContain("key-user", text);

            AuthenticationDataClass loaded = new AuthenticationDataClass();
            Assert.True(loaded.Load(folder, BootAdminFileType.File_BootAdmin2));
            Assert.Equal(Entries(saved), Entries(loaded));
        }

        [Fact]
        public void LoadMigratesOldFileToBootAdmin2()
        {
            AESCryptographyManager crypto = new AESCryptographyManager();
            AuthDataXMLV100 old = new AuthDataXMLV100();
            // The old format keeps each user and password encrypted under Key1; the empty IV
            // string gives each value a fresh random IV.
            old.PSSCT = new UserPass(crypto.Encode("", "root", KeyID.Key1), crypto.Encode("", "root-pass", KeyID.Key1));
            old.Camera = new UserPass(crypto.Encode("", "camera-user", KeyID.Key1), crypto.Encode("", "camera-pass", KeyID.Key1));
            old.Recorder = new UserPass(crypto.Encode("", "rec-user", KeyID.Key1), crypto.Encode("", "rec-pass", KeyID.Key1));
            byte[] body = old.ConvertToByte<AuthDataXMLV100>();
            // Hand-built 10-byte header: identifier, version 1.0, then the sum of all body bytes
            // as a 4-byte int, so a body of bytes 1, 2 and 3 would give checksum 6.
            byte[] header = Encoding.UTF8.GetBytes(".cif").Concat(new byte[] { 1, 0 }).Concat(BitConverter.GetBytes(body.Sum(b => (int)b))).ToArray();
            string oldPath = Path.Combine(folder, FILENAME);
            File.WriteAllBytes(oldPath, header.Concat(body).ToArray());
            // Migration writes BootAdmin2.cif into AppDataPath, so it must point at the test
            // folder.
            SharedInstance.AppDataPath = folder;

            // While BootAdmin2.cif cannot be written, the old file must stay.
            string blocker = Directory.CreateDirectory(Path.Combine(folder, FILENAME_2)).FullName;
            // A directory named BootAdmin2.cif makes the write fail, yet Load still returns true
            // with the entries read, while the old file stays and LastErrText is set.
            AuthenticationDataClass failed = new AuthenticationDataClass();
            Assert.True(failed.Load(folder, failed.ExistFile(folder)));
            Assert.True(File.Exists(oldPath));
            Assert.NotEmpty(failed.LastErrText);
            Assert.Equal(("camera-user", "camera-pass"), (failed.Camera.User, failed.Camera.Password));
            // Removing the blocker lets the next Load complete the migration.
            Directory.Delete(blocker);

            AuthenticationDataClass auth = new AuthenticationDataClass();
            Assert.True(auth.Load(folder, auth.ExistFile(folder)));

            // After migration the old file is gone and ExistFile reports BootAdmin2.cif. Camera
            // and Recorder keep their decrypted values, while PSSCT holds the SHA-256 hex hashes
            // of its decrypted user and password.
            Assert.False(File.Exists(oldPath));
            Assert.Equal(BootAdminFileType.File_BootAdmin2, auth.ExistFile(folder));
            Assert.Equal(("camera-user", "camera-pass"), (auth.Camera.User, auth.Camera.Password));
            Assert.Equal(("rec-user", "rec-pass"), (auth.Recorder.User, auth.Recorder.Password));
            Assert.Equal(crypto.GenerateAuthenticationHash("root"), auth.PSSCT.User);
            Assert.Equal(crypto.GenerateAuthenticationHash("root-pass"), auth.PSSCT.Password);
            AuthenticationDataClass reloaded = new AuthenticationDataClass();
            Assert.True(reloaded.Load(folder, BootAdminFileType.File_BootAdmin2));
            Assert.Equal(Entries(auth), Entries(reloaded));
        }

        [Fact]
        public void ExistFileAndDeleteFileFollowBothFiles()
        {
            AuthenticationDataClass auth = WithEntries();
            Assert.Equal(BootAdminFileType.File_BootNotExists, auth.ExistFile(folder));
            auth.Save(folder);
            Assert.Equal(BootAdminFileType.File_BootAdmin2, auth.ExistFile(folder));
            File.WriteAllBytes(Path.Combine(folder, FILENAME), new byte[] { 0 });
            // With both files present ExistFile reports the old one, even though it holds a single
            // zero byte.
            Assert.Equal(BootAdminFileType.File_BootAdmin, auth.ExistFile(folder));

            // DeleteFile removes BootAdmin2.cif only and leaves the old file in place.
            auth.DeleteFile(folder);
            Assert.False(File.Exists(Path.Combine(folder, FILENAME_2)));
            Assert.True(File.Exists(Path.Combine(folder, FILENAME)));
        }

        [Fact]
        public void LoadRefusesMissingShortOrDamagedFiles()
        {
            AuthenticationDataClass auth = WithEntries();
            // No file has been saved yet, so Load returns false.
            Assert.False(auth.Load(folder, BootAdminFileType.File_BootAdmin2));

            auth.Save(folder);
            string path = Path.Combine(folder, FILENAME_2);
            byte[] good = File.ReadAllBytes(path);
            // Three one-byte damages, each of which must make Load return false: the first
            // identifier byte, major version 2, and the first body byte with its low bit flipped,
            // which changes the checksum.
            foreach ((int index, byte value) in new[] { (0, (byte)'x'), ((int)HeaderIndex.MajorVer, (byte)2), ((int)HeaderIndex.HeaderSize, (byte)(good[(int)HeaderIndex.HeaderSize] ^ 1)) })
            {
                byte[] damaged = (byte[])good.Clone();
                damaged[index] = value;
                File.WriteAllBytes(path, damaged);
                Assert.False(new AuthenticationDataClass().Load(folder, BootAdminFileType.File_BootAdmin2), $"byte {index}");
            }
            // Nine bytes is one short of the 10-byte header.
            File.WriteAllBytes(path, good.Take(9).ToArray());
            Assert.False(new AuthenticationDataClass().Load(folder, BootAdminFileType.File_BootAdmin2));
        }

        [Fact]
        public void SaveReportsErrorWhenFileCannotBeWritten()
        {
            // A directory in place of the file makes the write fail, so Save returns RetCode.Error
            // as an int and sets LastErrText.
            Directory.CreateDirectory(Path.Combine(folder, FILENAME_2));
            AuthenticationDataClass auth = WithEntries();
            Assert.Equal((int)RetCode.Error, auth.Save(folder));
            Assert.NotEmpty(auth.LastErrText);
        }

        [Fact]
        public void BodyDataMovesEntriesBetweenInstances()
        {
            AuthenticationDataClass source = WithEntries();
            AuthenticationDataClass target = new AuthenticationDataClass();
            // Passing one instance's GetBodyData into another's SetBodyData carries all seven
            // entries across.
            target.SetBodyData(source.GetBodyData(), false);
            Assert.Equal(Entries(source), Entries(target));
        }

        [Fact]
        public void AesRoundTripsOnlyUnderItsOwnKey()
        {
            AESCryptographyManager crypto = new AESCryptographyManager();
            foreach (KeyID key in new[] { KeyID.Key0, KeyID.Key1, KeyID.Key5 })
            {
                string cipher = crypto.Encode("", "secret ü", key);
                Assert.Equal("secret ü", crypto.Decode(cipher, key));
                // Decrypts with another key: Key5 for Key0 and Key1, and Key0 for Key5. A wrong
                // key usually fails the PKCS7 padding check and throws; otherwise it gives other
                // text. Either way the result must differ.
                KeyID other = key == KeyID.Key5 ? KeyID.Key0 : KeyID.Key5;
                string wrong;
                try
                {
                    wrong = crypto.Decode(cipher, other);
                }
                catch (CryptographicException)
                {
                    wrong = null;
                }
                Assert.NotEqual("secret ü", wrong);
            }
            // The hash is deterministic and gives different output for different inputs.
            Assert.Equal(crypto.GenerateAuthenticationHash("a"), crypto.GenerateAuthenticationHash("a"));
            Assert.NotEqual(crypto.GenerateAuthenticationHash("a"), crypto.GenerateAuthenticationHash("b"));
        }
    }
}
