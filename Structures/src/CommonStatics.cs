using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Structures
{
    public static class CommonStatics
    {
        /// <summary>
        /// Logs from the start, so the library can log before the player swaps in its own log.
        /// </summary>
        public static LogErrors logErrors = new LogErrors();

        public static string ServerIp = string.Empty;
        public static byte[] ServerPass = new byte[0];
        /// <summary>
        /// The upload address; empty when webserver.pack isn't there.
        /// </summary>
        public static string WebServerPath = string.Empty;

        /// <summary>
        /// Belongs to the licence.
        /// </summary>
        public static int ThirdProtection;

        /// <summary>
        /// Letters and digits that a hash byte maps to; one case only, as Windows file names have.
        /// </summary>
        private const string HashCharacters = "0123456789abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// The time of day in the current culture's short time format.
        /// </summary>
        public static string ToCultureString(TimeSpan time)
        {
            return new DateTime(time.Ticks).ToString("t", CultureInfo.CurrentCulture);
        }

        public static byte[] SubArray(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Reads server.pack beside the program: the server's address line, then the pass as
        /// client.pack holds it (length line, pass characters). A missing pack leaves the values
        /// empty.
        /// </summary>
        public static void LoadServerPack()
        {
            try
            {
                using (StreamReader reader = new StreamReader(Path.Combine(Application.StartupPath, "server.pack")))
                {
                    string serverIp = reader.ReadLine().Trim();
                    int strLen = int.Parse(reader.ReadLine());
                    byte[] pass = new byte[strLen];
                    for (int i = 0; i < strLen; i++)
                        pass[i] = (byte)reader.Read();
                    ServerIp = serverIp;
                    ServerPass = pass;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the upload address from the first line of webserver.pack beside the program. A
        /// missing pack leaves it empty.
        /// </summary>
        public static void LoadWebServerPack()
        {
            try
            {
                using (StreamReader reader = new StreamReader(Path.Combine(Application.StartupPath, "webserver.pack")))
                    WebServerPath = reader.ReadLine().Trim();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps each byte of a SHA-1 hash to a letter or digit, so that the hash can name a file in
        /// Uploads and stand in a URL.
        /// </summary>
        public static byte[] ToMyHash(this byte[] hash)
        {
            byte[] result = new byte[hash.Length];
            for (int i = 0; i < hash.Length; i++)
                result[i] = (byte)HashCharacters[hash[i] % HashCharacters.Length];
            return result;
        }

        public static string ToFileName(this byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }
    }
}
