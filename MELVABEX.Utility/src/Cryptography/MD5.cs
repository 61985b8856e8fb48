/*
 * Hashes text or a file's bytes with MD5 or SHA512 through HashAlgorithm.Create and returns the
 * digest as text. Strings are UTF-8 encoded first. To32 returns uppercase hex; the other methods
 * return Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MELVABEX.Utility.Cryptography
{
    public static class MD5
    {
        /// <summary>
        /// 生成128位MD5签名.
        /// </summary>
        /// <param name="source">要签名的字符串.</param>
        /// <returns>签名结果</returns>
        public static string To32(string source) {
            var md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");//128bit

            byte[] data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));

            // BitConverter.ToString writes each of the 16 bytes as two uppercase hex digits joined
            // by dashes, such as "0A-1B-…"; removing the dashes leaves 32 characters.
            return BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// 生成MD5签名.
        /// </summary>
        /// <param name="source">要签名的字符串.</param>
        /// <returns>签名结果</returns>
        public static string Compute(string source) {
            var md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");//128bit

            byte[] data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));

            // Base64 of the 16-byte digest is 24 characters, ending in "==" padding.
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// 生成SHA512签名.
        /// </summary>
        /// <param name="source">要签名的字符串.</param>
        /// <returns>签名结果</returns>
        public static string SHA512(string source) {
            var md5 = System.Security.Cryptography.HashAlgorithm.Create("SHA512");

            byte[] data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));

            // The 64-byte SHA512 digest becomes 88 Base64 characters.
            return Convert.ToBase64String(data);
        }

        /// <summary>
        ///  生成MD5签名.
        /// </summary>
        /// <param name="filename">要签名的文件名.</param>
        /// <returns></returns>
        public static string ComputeFile(string filename)
        {
            var md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
            // The whole file is read into memory before hashing, so memory use grows with the
            // file's size.
            var data = File.ReadAllBytes(filename);
            data = md5.ComputeHash(data);

            return Convert.ToBase64String(data);
        }
    }
}
