/*
 * Appends lines stamped with the current time to a daily log file in Konfig.TempPfad\Logging. Null
 * or empty text is ignored.
 */
using System;
using System.IO;

namespace ZallaVo.Installer.V2
{
    internal class Logging
    {
        private static string LoggingOrdner = Path.Combine(Konfig.TempPfad, "Logging");
        /// <summary>
        /// The file name is fixed once per process, so entries written after midnight still go to
        /// the start day's file.
        /// </summary>
        private static string LogDatei = Path.Combine(LoggingOrdner, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        internal static void Schreiben(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            if (!Directory.Exists(Konfig.TempPfad))
            {
                Directory.CreateDirectory(Konfig.TempPfad);
            }
            if (!Directory.Exists(LoggingOrdner))
            {
                Directory.CreateDirectory(LoggingOrdner);
            }

            string satz = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {text}";

            File.AppendAllText(LogDatei, satz + Environment.NewLine);
        }
    }
}
