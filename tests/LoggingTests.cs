/*
 * Checks that Logging.Schreiben appends one timestamped line to the daily log under
 * TempPfad/Logging and writes nothing for empty or null text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using ZallaVo.Installer.V2;
using KonfigV2 = ZallaVo.Installer.V2.Konfig;

namespace ZallaVo.Installer.Tests
{
    public class LoggingTests
    {
        private static readonly string LogDatei = Path.Combine(KonfigV2.TempPfad, "Logging", DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        [Fact]
        public void Schreiben_HaengtZeileMitZeitstempelAn()
        {
            string text = "Test " + Guid.NewGuid();

            Logging.Schreiben(text);

            // The trailing $ requires the new line to be the last thing in the file, and the
            // unique Guid keeps it from matching an earlier run.
            Assert.Matches(@"\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] " + text + Regex.Escape(Environment.NewLine) + "$", File.ReadAllText(LogDatei));
        }

        [Fact]
        public void Schreiben_LeererTextSchreibtNichts()
        {
            Logging.Schreiben("vorher");
            long laenge = new FileInfo(LogDatei).Length;

            Logging.Schreiben("");
            Logging.Schreiben(null);

            Assert.Equal(laenge, new FileInfo(LogDatei).Length);
        }
    }
}
