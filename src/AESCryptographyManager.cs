using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lorvolin.Bus.AdminConsole.AcCommon
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) encryption of the .cif files' text, and the one-way hash of
    /// credentials.
    /// </summary>
    public class AESCryptographyManager
    {
        #region enum
        /// <summary>
        /// The keys. Each has its own fixed key.
        /// </summary>
        public enum KeyID
        {
            /// <summary>Body of a BootAdmin.cif</summary>
            Key0 = 0,
            /// <summary>Each user and password inside a BootAdmin.cif</summary>
            Key1 = 1,
            /// <summary>Body of a BootAdmin2.cif</summary>
            Key5 = 5,
        }
        #endregion enum

        #region const
        private static readonly Dictionary<KeyID, byte[]> Keys = new Dictionary<KeyID, byte[]>
        {
            { KeyID.Key0, Convert.FromHexString("cef510deb37500574ce88471cdb9abefbbeafa02fb2b12a177335aad1f620ba8") },
            { KeyID.Key1, Convert.FromHexString("f6dee55fec0b11d1f817ddaa8c4d4b282dc310ef3cb0a44086b2fa4e5f0f640a") },
            { KeyID.Key5, Convert.FromHexString("4fbbc363c92bde6c06d7c136fa9ac14f9684d7ce521b65cc0e082bfe5a18a021") },
        };
        #endregion const

        #region 公開関数
        /// <summary>
        /// Encrypts the UTF-8 bytes of the text.
        /// </summary>
        /// <param name="iv">The IV as Base64; empty gives a fresh random IV</param>
        /// <returns>Base64 of the IV followed by the ciphertext</returns>
        public string Encode(string iv, string plainText, KeyID keyID)
        {
            using (Aes aes = CreateAes(keyID))
            {
                if (!string.IsNullOrEmpty(iv))
                {
                    aes.IV = Convert.FromBase64String(iv);
                }
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Reverses Encode under the same KeyID.
        /// </summary>
        public string Decode(string cipherText, KeyID keyID)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(keyID))
            {
                int ivLength = aes.BlockSize / 8;
                byte[] plain = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text, as a hex string.
        /// </summary>
        public string GenerateAuthenticationHash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
        #endregion 公開関数

        #region 内部関数
        private static Aes CreateAes(KeyID keyID)
        {
            Aes aes = Aes.Create();
            aes.Key = Keys[keyID];
            return aes;
        }
        #endregion 内部関数
    }
}
