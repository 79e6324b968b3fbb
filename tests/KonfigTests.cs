using System.IO;
using System.IO.Compression;
using Xunit;
using KonfigV2 = ZallaVo.Installer.V2.Konfig;

namespace ZallaVo.Installer.Tests
{
    public class KonfigTests
    {
        [Fact]
        public void EntpackeZipDateiMitUeberschreiben_EntpacktUndUeberschreibt()
        {
            string ordner = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string ziel = Path.Combine(ordner, "Ziel");
            string zip = Path.Combine(ordner, "paket.zip");
            Directory.CreateDirectory(Path.Combine(ziel, "Program"));
            File.WriteAllText(Path.Combine(ziel, "Program", "a.dll"), "alt");
            using (ZipArchive archiv = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(archiv.CreateEntry("Program/a.dll").Open()))
                    writer.Write("neu");
                archiv.CreateEntry("Leer/");
            }

            KonfigV2.EntpackeZipDateiMitUeberschreiben(zip, ziel);

            Assert.Equal("neu", File.ReadAllText(Path.Combine(ziel, "Program", "a.dll")));
            Assert.True(Directory.Exists(Path.Combine(ziel, "Leer")));
        }
    }
}
