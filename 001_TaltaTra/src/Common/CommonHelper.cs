namespace TaltaTra.Common
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    using PCLCrypto;

    internal static class CommonHelper
    {
        internal static string DecodeUnicodeText(string encoded)
        {
            var regex = new Regex(@"\\u([\dA-Fa-f]{4})");

            return
                regex.Replace(encoded, v => ((char)Convert.ToInt32(v.Groups[1].Value, 16)).ToString());
        }

        internal static string MD5Hash(string text)
        {
            var algorithmProvider = WinRTCrypto.HashAlgorithmProvider;
            var hasher = algorithmProvider.OpenAlgorithm(HashAlgorithm.Md5);
            var result = hasher.HashData(Encoding.UTF8.GetBytes(text));

            var output = new StringBuilder();
            // Each of the 16 digest bytes becomes two lowercase hex digits, so the result is 32
            // characters long; the byte 10 is written as 0a.
            foreach (var b in result)
            {
                output.AppendFormat("{0:x2}", b);
            }

            return output.ToString();
        }
    }
}
