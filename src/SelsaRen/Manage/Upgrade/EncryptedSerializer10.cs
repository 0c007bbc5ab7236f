/*
 * Reads a file holding a binary-formatted list of byte arrays, decrypts each array with Rijndael
 * using a key built from a fixed password, and reads one data-contract object from each decrypted
 * array. DeserializeEncrypted handles the file step and calls FromEncryptedByteArray once per
 * element. A nested binder lets the binary deserializer bind only the list and byte-array types.
 */
namespace SelsaRen.Manage.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Text;

    [DataContract]
    public class EncryptedSerializer10
    {
        private const string ENCRYPTION_PASSWORD = "password";

        public static T FromEncryptedByteArray<T>(byte[] data)
        {
            var encoding10 = new UnicodeEncoding();
            // UTF-16 gives two bytes per character, so the eight-character password yields 16
            // bytes; the same array serves as both key and IV below.
            var key = encoding10.GetBytes(ENCRYPTION_PASSWORD);
            var encryptor = new RijndaelManaged();

            var returnValue = default(T);

            using (var memoryStream = new MemoryStream(data))
            using (var cryptoStream = new CryptoStream(memoryStream,
                encryptor.CreateDecryptor(key, key),
                CryptoStreamMode.Read))
            {
                var serializer = new DataContractSerializer(typeof (T));
                // The decrypted bytes must hold the data-contract XML form of T.
                returnValue = (T) serializer.ReadObject(cryptoStream);
            }

            return returnValue;
        }

        public static List<T> DeserializeEncrypted<T>(string path)
        {
            List<byte[]> byteChain;
            using (Stream stream = File.Open(path, FileMode.Open))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Binder = new ByteChainBinder();
                // The top-level object must be a list of byte arrays, each element one encrypted
                // object.
                byteChain = (List<byte[]>)bFormatter.Deserialize(stream);
            }

            List<T> deserializedItems = new List<T>();

            // Results keep the stored order, and an empty chain gives an empty list.
            foreach (var item in byteChain)
                deserializedItems.Add(FromEncryptedByteArray<T>(item));

            return deserializedItems;
        }

        private sealed class ByteChainBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // An unresolvable name gives null here, which matches neither allowed type and
                // reaches the exception.
                var type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == typeof(List<byte[]>) || type == typeof(byte[]))
                    return type;

                throw new SerializationException("Unexpected type in configuration file: " + typeName);
            }
        }
    }
}
