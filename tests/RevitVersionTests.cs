/*
 * Checks how KonfigV2.Lesen detects installed Revit years from a fake AppData tree. The
 * constructor points both XDG_CONFIG_HOME and AppdataPfad at a fresh temp folder, and Dispose
 * restores both because they are process-wide. One test builds a complete year, the other leaves
 * the tree empty.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Xunit;
using ZallaVo.Installer.Klassen;
using KonfigV2 = ZallaVo.Installer.V2.Konfig;
using RevitVersionV2 = ZallaVo.Installer.V2.RevitVersion;

namespace ZallaVo.Installer.Tests
{
    public class RevitVersionTests : IDisposable
    {
        private readonly string _appdata = Hilfe.TempOrdner();
        private readonly string _vorherXdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _vorherAppdataPfad = KonfigV2.AppdataPfad;

        public RevitVersionTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appdata);
            KonfigV2.AppdataPfad = Path.Combine(_appdata, "Autodesk", "Revit");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _vorherXdg);
            KonfigV2.AppdataPfad = _vorherAppdataPfad;
        }

        [Fact]
        public void Lesen_FindetJahrMitRevitIniUndToolsOrdner()
        {
            int jahr = DateTime.Now.Year;
            string jahrOrdner = Path.Combine(KonfigV2.AppdataPfad, $"Autodesk Revit {jahr}");
            Directory.CreateDirectory(jahrOrdner);
            // Revit schreibt die Revit.ini als UTF-16LE mit FF FE.
            File.WriteAllText(Path.Combine(jahrOrdner, "Revit.ini"), "[Jrnl]\r\nUsername=falsch\r\n[Partitions]\r\n Username = max.muster \r\n", Encoding.Unicode);
            // The previous year's folder has no Revit.ini or add-in file and is expected not to be
            // listed.
            Directory.CreateDirectory(Path.Combine(KonfigV2.AppdataPfad, $"Autodesk Revit {jahr - 1}"));

            string root = Path.Combine(_appdata, "Tools");
            string addinDatei = AddIn.RevitAddinDatei(jahr);
            Directory.CreateDirectory(Path.GetDirectoryName(addinDatei));
            using (FileStream stream = new FileStream(addinDatei, FileMode.Create))
            {
                new XmlSerializer(typeof(RevitAddIns)).Serialize(stream, new RevitAddIns
                {
                    AddIn = new AddIn { Type = "Application", Assembly = Path.Combine(root, jahr.ToString(), "Program", "Zallavo.Revit.dll") }
                });
            }

            KonfigV2.Lesen();

            RevitVersionV2 version = Assert.Single(KonfigV2.RevitVersionInstalliert);
            Assert.Same(version, KonfigV2.RevitVersionAuswahl);
            Assert.Equal(jahr, version.Version);
            Assert.Equal("max.muster", version.AutodeskId);
            Assert.Equal(root, version.ToolsOrdner);
            Assert.True(version.ToolsVorhanden);
            // No licence data is created, so LizenzVorhanden is expected to be false.
            Assert.False(version.LizenzVorhanden);
        }

        [Fact]
        public void Lesen_OhneRevitJahrLaesstAuswahlLeer()
        {
            KonfigV2.Lesen();

            // With no year folders the list is empty and no version gets selected.
            Assert.Empty(KonfigV2.RevitVersionInstalliert);
            Assert.Null(KonfigV2.RevitVersionAuswahl);
        }
    }
}
