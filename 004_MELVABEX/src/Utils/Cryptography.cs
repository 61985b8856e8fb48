using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MELVABEX.Utility.Cryptography
{
    /// <summary>DES (CBC, PKCS7) of UTF-8 text to Base64 and back; key and IV are the first 8 bytes of the given texts.</summary>
    public static class DESCrypto
    {
        public static string DESEncrypt(string text, string key, string iv)
        {
            using (var des = Create(key, iv))
            using (var enc = des.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>Throws (FormatException, CryptographicException) on text that was not made with this key.</summary>
        public static string DESDecrypt(string text, string key, string iv)
        {
            using (var des = Create(key, iv))
            using (var dec = des.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static DES Create(string key, string iv)
        {
            var des = DES.Create();
            des.Key = Bytes8(key);
            des.IV = Bytes8(iv);
            return des;
        }

        private static byte[] Bytes8(string s)
        {
            var bytes = new byte[8];
            var src = Encoding.UTF8.GetBytes(s ?? "");
            Array.Copy(src, bytes, Math.Min(8, src.Length));
            return bytes;
        }
    }

    /// <summary>RSA (PKCS#1 v1.5) of UTF-8 text with XML keys; long texts go block by block, Base64 out.</summary>
    public class RSACrypto
    {
        public RSACryptoServiceProvider GetRSAProvider()
        {
            return new RSACryptoServiceProvider(1024);
        }

        public string RSAEncrypt(string xmlPublicKey, string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                return RSAEncrypt(rsa, xmlPublicKey, text);
            }
        }

        public string RSAEncrypt(RSACryptoServiceProvider rsa, string xmlPublicKey, string text)
        {
            rsa.FromXmlString(xmlPublicKey);
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            int block = rsa.KeySize / 8 - 11;
            using (var ms = new MemoryStream())
            {
                for (int i = 0; i < bytes.Length || i == 0; i += block)
                {
                    var part = new byte[Math.Min(block, bytes.Length - i)];
                    Array.Copy(bytes, i, part, 0, part.Length);
                    var enc = rsa.Encrypt(part, false);
                    ms.Write(enc, 0, enc.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string RSADecrypt(string xmlPrivateKey, string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPrivateKey);
                var bytes = Convert.FromBase64String(text);
                int block = rsa.KeySize / 8;
                using (var ms = new MemoryStream())
                {
                    for (int i = 0; i < bytes.Length; i += block)
                    {
                        var part = new byte[block];
                        Array.Copy(bytes, i, part, 0, block);
                        var dec = rsa.Decrypt(part, false);
                        ms.Write(dec, 0, dec.Length);
                    }
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }
    }
}
