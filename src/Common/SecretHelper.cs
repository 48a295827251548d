/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 lowercase
 * hexadecimal characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public class SecretHelper
    {
        public static string MD5Encrypt(string input)
        {
            return ToHexString(ToMD5(Encoding.UTF8.GetBytes(input)));
        }

        private static byte[] ToMD5(byte[] bytes)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return md5.ComputeHash(bytes);
            }
        }

        private static string ToHexString(byte[] bytes, bool lowerCase = true)
        {
            if (bytes.Length == 0)
                return string.Empty;

            int n = bytes.Length * 2;
            var chars = new char[n];
            int p = 0;
            // Each byte fills two characters, the high nibble from b / 16 and the low from b % 16;
            // 175 gives 10 and 15, written as "af".
            for (var i = 0; i < n; i += 2)
            {
                var b = bytes[p++];
                chars[i] = GetHexValue(b / 16);
                chars[i + 1] = GetHexValue(b % 16);
            }
            return new string(chars);
        }

        private static char GetHexValue(int i, bool lowerCase = true)
        {
            if (i < 10)
                return (char)(i + 0x30);
            // 0x41 is 'A' and adding 0x20 moves to lowercase, so 10 to 15 map to a to f.
            return (char)(i - 10 + 0x41 + (lowerCase ? 0x20 : 0));
        }
    }
}
