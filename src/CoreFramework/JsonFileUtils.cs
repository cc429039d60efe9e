using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CoreFramework.Json
{
    /// <summary>
    /// Writes JSON save files under the persistent data folder, plain (UTF-8 text) or encrypted.
    ///
    /// An encrypted file is AES-256 in CBC mode with PKCS7 padding: a random 16-byte IV followed
    /// by the cipher text of the UTF-8 JSON. The key is the SHA-256 of a fixed phrase, so every
    /// build reads every other build's saves. This keeps save files from being edited by hand; it
    /// is not a secret.
    ///
    /// A file is written to a temporary file first and then moved over the old one, so a reader
    /// (or a crash) never sees half a file. Writes may come from the save thread.
    /// </summary>
    public static class JsonFileUtils
    {
        #region Constants
        private const string k_keyPhrase = "CoreFramework.SaveData.v1";
        private const int k_ivLength = 16;
        #endregion

        #region Private Static
        private static readonly object s_writeLock = new object();
        private static byte[] s_key;
        #endregion

        #region Public
        /// <summary>
        /// Serialises data to JSON and writes it to the file (relative to the persistent data
        /// folder), creating its folder if needed. A failure is logged as an error.
        /// </summary>
        public static void SaveDataToJsonFile(string file, object data, bool encrypt)
        {
            string absolutePath = FileSystem.GetAbsolutePath(file, FileSystem.Location.Persistent);

            try
            {
                string json = JsonWrapper.Serialize(data);
                byte[] bytes = encrypt ? Encrypt(json) : Encoding.UTF8.GetBytes(json);

                lock (s_writeLock)
                {
                    string folder = Path.GetDirectoryName(absolutePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    string temporaryPath = absolutePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllBytes(temporaryPath, bytes);
                    File.Move(temporaryPath, absolutePath, true);
                }
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("JsonFileUtils: failed to save '{0}' - {1}", absolutePath, exception.Message);
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// The JSON text of a file written by SaveDataToJsonFile. Throws when the file cannot be
        /// read or decrypted.
        /// </summary>
        internal static string ReadJsonText(string absolutePath, bool encrypted)
        {
            byte[] bytes = File.ReadAllBytes(absolutePath);
            return encrypted ? Decrypt(bytes) : Encoding.UTF8.GetString(bytes);
        }
        #endregion

        #region Private
        private static byte[] GetKey()
        {
            if (s_key == null)
            {
                s_key = SHA256.HashData(Encoding.UTF8.GetBytes(k_keyPhrase));
            }
            return s_key;
        }

        private static byte[] Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                aes.GenerateIV();

                byte[] cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV, PaddingMode.PKCS7);

                byte[] result = new byte[k_ivLength + cipherText.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, k_ivLength);
                Buffer.BlockCopy(cipherText, 0, result, k_ivLength, cipherText.Length);
                return result;
            }
        }

        private static string Decrypt(byte[] data)
        {
            if (data.Length < k_ivLength)
            {
                throw new CryptographicException("The file is too short to be encrypted data");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();

                byte[] iv = new byte[k_ivLength];
                Buffer.BlockCopy(data, 0, iv, 0, k_ivLength);

                byte[] plainText = aes.DecryptCbc(new ReadOnlySpan<byte>(data, k_ivLength, data.Length - k_ivLength), iv, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plainText);
            }
        }
        #endregion
    }
}
