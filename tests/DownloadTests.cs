/*
 * Exercises the V2 download path against a local TestServer. The tests fetch a year XML and read
 * its packages, fail cleanly on a missing file, and download a package zip and extract it over an
 * existing installation. A fourth test checks that extraction refuses an entry pointing outside
 * the target. Each test instance gets its own server and local temp folders.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Xunit;
using ZallaVo.Installer.V2;
using KonfigV2 = ZallaVo.Installer.V2.Konfig;
using RevitVersionV2 = ZallaVo.Installer.V2.RevitVersion;

namespace ZallaVo.Installer.Tests
{
    public class DownloadTests
    {
        private readonly string _server = Hilfe.TempOrdner();
        private readonly string _lokal = Hilfe.TempOrdner();

        [Fact]
        public async Task JahrXml_WirdGeladenUndPaketeGelesen()
        {
            Directory.CreateDirectory(Path.Combine(_server, "2025"));
            // The assertions expect each package's Ordner sizes summed: Basic 100+200=300 bytes as
            // "1 kB", GIS 1024+1024=2048 as "2 kB" even with one unnamed Ordner, and Familien
            // 2097152+1048576=3145728 as "3 MB".
            File.WriteAllText(Path.Combine(_server, "2025", "2025.xml"),
                "<Konfig Datum=\"2025-05-01\">" +
                "<Paket Name=\"Basic\"><Ordner Name=\"Program\" DateiGroesse=\"100\"/><Ordner Name=\"Config\" DateiGroesse=\"200\"/></Paket>" +
                "<Paket Name=\"GIS\"><Ordner Name=\"Program\" DateiGroesse=\"1024\"/><Ordner DateiGroesse=\"1024\"/></Paket>" +
                "<Paket Name=\"Familien\"><Ordner Name=\"Program\" DateiGroesse=\"2097152\"/><Ordner Name=\"Daten\" DateiGroesse=\"1048576\"/></Paket>" +
                "<Paket Name=\"Kern\" IstPflicht=\"true\"><Ordner Name=\"Program\" DateiGroesse=\"100\"/></Paket>" +
                "</Konfig>");
            string xmlDatei = Path.Combine(_lokal, "2025.xml");
            // UpdateRootUrl is static, so it is saved here and restored in finally; otherwise
            // later tests would point at a closed server.
            string vorherUrl = KonfigV2.UpdateRootUrl;

            using (TestServer server = new TestServer(_server))
            {
                KonfigV2.UpdateRootUrl = server.Url;
                try
                {
                    // Relies on XmlUrl for 2025 resolving under UpdateRootUrl to 2025/2025.xml,
                    // the only file the server holds.
                    await KonfigV2.DownloadToTempAsync(new RevitVersionV2 { Version = 2025 }.XmlUrl, xmlDatei);
                }
                finally
                {
                    KonfigV2.UpdateRootUrl = vorherUrl;
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlDatei);
            ModulAuswahl[] module = xmlDoc.SelectNodes("Konfig/Paket").Cast<XmlNode>().Select(ModulAuswahl.XmlNodeLesen).ToArray();

            Assert.Equal(new[] { "Basic", "GIS", "Familien" }, module.Take(3).Select(m => m.Name));
            Assert.Equal(new[] { "1 kB", "2 kB", "3 MB" }, module.Take(3).Select(m => m.DownloadGroesse));
            // The IstPflicht package Kern is expected to read as null instead of a selectable
            // module.
            Assert.Null(module[3]);
        }

        [Fact]
        public async Task Download_FehlendeDateiWirftOhneLokaleDatei()
        {
            string zielDatei = Path.Combine(_lokal, "fehlt.zip");

            using (TestServer server = new TestServer(_server))
            {
                // The server answers 404; the download is expected to raise FileNotFoundException
                // naming the full URL and to leave no partial file behind.
                FileNotFoundException fehler = await Assert.ThrowsAsync<FileNotFoundException>(
                    () => KonfigV2.DownloadToTempAsync(server.Url + "2025/fehlt.zip", zielDatei));

                Assert.Contains(server.Url + "2025/fehlt.zip", fehler.Message);
            }
            Assert.False(File.Exists(zielDatei));
        }

        [Fact]
        public async Task PaketZip_WirdGeladenUndUeberschreibendEntpackt()
        {
            Directory.CreateDirectory(Path.Combine(_server, "2025", "Basic"));
            // Disposing the archive finishes the zip before the server reads it. The nested entry
            // checks that subfolders such as de are created on extraction.
            using (ZipArchive archiv = ZipFile.Open(Path.Combine(_server, "2025", "Basic", "Program.zip"), ZipArchiveMode.Create))
            {
                Eintrag(archiv, "Zallavo.Revit.dll", "neu");
                Eintrag(archiv, "de/Zallavo.Revit.resources.dll", "de");
            }
            string zipPfad = Path.Combine(_lokal, "Program.zip");
            string installation = Path.Combine(_lokal, "Tools", "2025", "Basic", "Program");
            Directory.CreateDirectory(installation);
            // An existing file of the same name must be replaced, so "alt" is expected to become
            // "neu".
            File.WriteAllText(Path.Combine(installation, "Zallavo.Revit.dll"), "alt");

            using (TestServer server = new TestServer(_server))
            {
                await KonfigV2.DownloadToTempAsync(server.Url + "2025/Basic/Program.zip", zipPfad);
            }
            KonfigV2.EntpackeZipDateiMitUeberschreiben(zipPfad, installation);

            Assert.Equal("neu", File.ReadAllText(Path.Combine(installation, "Zallavo.Revit.dll")));
            Assert.Equal("de", File.ReadAllText(Path.Combine(installation, "de", "Zallavo.Revit.resources.dll")));
        }

        [Fact]
        public void Entpacken_EintragAusserhalbDesZielsWirft()
        {
            string zipPfad = Path.Combine(_lokal, "boese.zip");
            using (ZipArchive archiv = ZipFile.Open(zipPfad, ZipArchiveMode.Create))
            {
                // An entry climbing out of the target with .. must make extraction throw
                // IOException, and nothing may land one level above Ziel.
                Eintrag(archiv, "../x.dll", "boese");
            }
            string ziel = Path.Combine(_lokal, "Ziel");

            Assert.Throws<IOException>(() => KonfigV2.EntpackeZipDateiMitUeberschreiben(zipPfad, ziel));

            Assert.False(File.Exists(Path.Combine(_lokal, "x.dll")));
        }

        private static void Eintrag(ZipArchive archiv, string name, string inhalt)
        {
            // Disposing the writer closes the entry stream; in Create mode ZipArchive allows only
            // one open entry stream, so the next CreateEntry depends on this.
            using (StreamWriter writer = new StreamWriter(archiv.CreateEntry(name).Open()))
            {
                writer.Write(inhalt);
            }
        }
    }
}
