// Stands in for the maker's LaNet library (namespaces LaNet.Utilits and LaNet.Log), which no
// registry serves: written from its callers in this tree.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LaNet.Utilits
{
    /// <summary>
    /// Reversible encryption of stored passwords (settings.xml, the database login the server sends):
    /// AES with a fixed key, Base64 text. Null and "" pass through unchanged.
    /// </summary>
    public static class EnrDcr
    {
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("LaNet.Utilits.EnrDcr"));
        private static readonly byte[] iv = new byte[16];

        public static string EnrResult(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(key, iv))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string DcrResult(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(key, iv))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }

    /// <summary>Time stamps in messages: the hexadecimal text of DateTime.Ticks (e.g. DateTime.Now.Ticks.ToString("X")).</summary>
    public static class DateConverter
    {
        public static DateTime ConvertFromHexString(string hex)
        {
            return new DateTime(Convert.ToInt64(hex, 16));
        }
    }

    /// <summary>Event data of a language change.</summary>
    public class ExtendedEventArgs : EventArgs
    {
        public ExtendedEventArgs(CultureInfo culture)
        {
        }
    }
}

namespace LaNet.Log
{
    public static class LogUtils
    {
        /// <summary>Appends a time-stamped line with the text and the exception (its full text when withTrace) to the file.</summary>
        public static void WriteErrLog(Exception ex, string text, bool withTrace, string fileName)
        {
            File.AppendAllText(fileName, DateTime.Now + " " + text + " " + (withTrace ? ex.ToString() : ex.Message) + Environment.NewLine);
        }
    }
}
