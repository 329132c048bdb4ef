using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Utils
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// MD5 of the string's UTF-8 bytes as 32 lowercase hex digits.
        /// </summary>
        public static string CalculateMD5Hash(this string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }
    }
}
