/*
 * Turns DataContract objects into bytes and back, as plain XML or encrypted with AES; the file
 * methods read or write whole files and pass a List<T> to the byte-array methods. An encrypted
 * buffer is a fresh random 16-byte IV followed by the ciphertext, and decryption splits that same
 * layout. Both directions call CreateAes, which derives the same key every time, so nothing about
 * the key is stored. Copy round-trips an object through plain bytes to get a deep copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// Stores DataContract objects as XML, plain or encrypted. The encrypted form (the 2.0
    /// format) is AES with a key derived from the product's password, and a random IV written
    /// ahead of the data.
    /// </summary>
    public static class GenericDataContractSerializer
    {
        private const string ENCRYPTION_PASSWORD = "SelsaRen.Manage 2.0";
        private const int IV_LENGTH = 16;
        private static readonly byte[] m_salt = { 0x53, 0x52, 0x4D, 0x32, 0x30, 0x4B, 0x65, 0x79 };

        public static void Serialize<T>(List<T> items, string path)
        {
            File.WriteAllBytes(path, ToByteArray(items));
        }

        public static List<T> Deserialize<T>(string path)
        {
            return FromByteArray<List<T>>(File.ReadAllBytes(path));
        }

        public static void SerializeEncrypted<T>(List<T> items, string path)
        {
            File.WriteAllBytes(path, ToEncryptedByteArray(items));
        }

        public static List<T> DeserializeEncrypted<T>(string path)
        {
            return FromEncryptedByteArray<List<T>>(File.ReadAllBytes(path));
        }

        public static byte[] ToByteArray<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, item);
                return stream.ToArray();
            }
        }

        public static T FromByteArray<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static byte[] ToEncryptedByteArray<T>(T item)
        {
            byte[] plain = ToByteArray(item);
            using (Aes aes = CreateAes())
            using (var stream = new MemoryStream())
            {
                aes.GenerateIV();
                // The IV is written unencrypted ahead of the ciphertext so that
                // FromEncryptedByteArray can read it back; 16 bytes is the AES block size.
                stream.Write(aes.IV, 0, IV_LENGTH);
                using (var cryptoStream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plain, 0, plain.Length);
                }
                // ToArray runs only after the CryptoStream is disposed, which writes the final
                // padded block; with the default PKCS7 padding, 20 plain bytes become 16 IV bytes
                // plus 32 cipher bytes, 48 in all.
                return stream.ToArray();
            }
        }

        public static T FromEncryptedByteArray<T>(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (var stream = new MemoryStream(data, IV_LENGTH, data.Length - IV_LENGTH))
            {
                byte[] iv = new byte[IV_LENGTH];
                Array.Copy(data, iv, IV_LENGTH);
                using (var cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(aes.Key, iv), CryptoStreamMode.Read))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(cryptoStream);
                }
            }
        }

        /// <summary>
        /// Returns a deep copy of a DataContract object.
        /// </summary>
        public static T Copy<T>(T item)
        {
            // No encryption is involved, so the copy costs one plain serialize and one
            // deserialize.
            return FromByteArray<T>(ToByteArray(item));
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (var keyBytes = new Rfc2898DeriveBytes(ENCRYPTION_PASSWORD, m_salt, 10000))
            {
                // The same password, salt and 10000 iterations yield the same 32 bytes on every
                // call, an AES-256 key, which lets a buffer written earlier be decrypted later.
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }
}
