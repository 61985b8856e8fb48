/*
 * Serializes an object with BinaryFormatter and returns the bytes as Base64 text. Decrypt reverses
 * these steps on text produced by Encrypt.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MELVABEX.Utility.Cryptography
{
    public static class ObjectCrypto
    {
        /// <summary>
        /// 进行二进制序列化后，转为Base64格式的字符串返回.
        /// </summary>
        /// <param name="obj">可序列化的对象.</param>
        /// <returns>Base64格式的字符串.</returns>
        public static string Encrypt(object obj)
        {
            BinaryFormatter formatter = null;
            MemoryStream ms = null; 

            try
            {
                formatter = new BinaryFormatter();
                ms = new MemoryStream();
                // Throws SerializationException if the object's type is not serializable; the
                // finally block still disposes the stream.
                formatter.Serialize(ms, obj);

                // ToArray copies only the bytes written, not the stream's whole buffer.
                var buffer = ms.ToArray();

                return Convert.ToBase64String(buffer);
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }
        }

        /// <summary>
        /// 将Base64格式的字符串二进制反序列化后构造为一个对象的实例.
        /// </summary>
        /// <param name="strBase64">Base64格式的字符串.</param>
        /// <param name="type">构造对象的类型.</param>
        /// <returns>构造的实例对象.</returns>
        public static object Decrypt(string strBase64, Type type)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();

            try
            {
                // Throws FormatException on text that is not valid Base64.
                var buffer = Convert.FromBase64String(strBase64);
                ms.Write(buffer, 0, buffer.Length);
                // Write leaves the position at the end, so without rewinding, Deserialize would
                // find no data and throw.
                ms.Position = 0;
                object obj = formatter.Deserialize(ms);
                return obj;
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }
            
        }

    }

}
