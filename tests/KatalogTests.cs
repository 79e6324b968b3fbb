/*
 * Checks the XML catalogue writers in Klassen. Version2 and Modul add entries to their file
 * without duplicates, and Datei records files and reads them back. Each test writes into its own
 * temp folder, then loads the file with XmlDocument and compares what the readers return.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZallaVo.Installer.Klassen;

namespace ZallaVo.Installer.Tests
{
    public class KatalogTests
    {
        private readonly string _ordner = Hilfe.TempOrdner();

        [Fact]
        public void Version2_SchreibtJedesPaarEinmalUndLiestNeuesteZuerst()
        {
            string xmlDatei = Path.Combine(_ordner, "Konfig.xml");

            // Four writes, one repeating the pair 2025/1.0 with ZielOrdner "b". The expected list
            // holds that pair once, keeping the first ZielOrdner "a", and is ordered by program
            // version descending: 1.2, 1.1, 1.0.
            Version2.KonfigXmlSchreiben(xmlDatei, new Version2 { RevitVersion = "2025", ProgramVersion = "1.0", ZielOrdner = "a" });
            Version2.KonfigXmlSchreiben(xmlDatei, new Version2 { RevitVersion = "2025", ProgramVersion = "1.2" });
            Version2.KonfigXmlSchreiben(xmlDatei, new Version2 { RevitVersion = "2025", ProgramVersion = "1.0", ZielOrdner = "b" });
            Version2.KonfigXmlSchreiben(xmlDatei, new Version2 { RevitVersion = "2024", ProgramVersion = "1.1" });

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlDatei);
            var liste = Version2.XmlNodeListLesen(xmlDoc.SelectNodes("Konfig/Version"));

            Assert.Equal(new[] { "2025 1.2", "2024 1.1", "2025 1.0" }, liste.Select(v => v.RevitVersion + " " + v.ProgramVersion));
            Assert.Equal("a", liste[2].ZielOrdner);
        }

        [Fact]
        public void Modul_SchreibtTabEinmalUndJedenNamenEinmal()
        {
            string xmlDatei = Path.Combine(_ordner, "Modules.xml");

            Modul.ModulesXmlSchreiben(xmlDatei, new Modul { Name = "Basic", OrdnerName = "Basic", DllDatei = "Basic.dll" });
            // Same Name with another folder and DLL: the second call is expected to leave the file
            // unchanged, so the single Modul keeps Basic's path and the Tab element appears once.
            Modul.ModulesXmlSchreiben(xmlDatei, new Modul { Name = "Basic", OrdnerName = "Anders", DllDatei = "Anders.dll" });

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlDatei);
            Assert.Single(xmlDoc.SelectNodes("Modules/Tab"));
            XmlNode modul = Assert.Single(xmlDoc.SelectNodes("Modules/Modul").Cast<XmlNode>());
            // Expected path shape: the ModulRootPfad placeholder, then OrdnerName, Program and
            // DllDatei.
            Assert.Equal(@"$(ModulRootPfad)Basic\Program\Basic.dll", modul.InnerText);
        }

        [Fact]
        public void Datei_RfaWirdAlsTxtMarkiertUndZurueckGelesen()
        {
            string xmlDatei = Path.Combine(_ordner, "Dateien.xml");
            FileInfo familie = new FileInfo(Path.Combine(_ordner, "Tuer.rfa"));
            FileInfo text = new FileInfo(Path.Combine(_ordner, "Liste.txt"));
            File.WriteAllText(familie.FullName, "rfa");
            File.WriteAllText(text.FullName, "txt");
            // A fixed date with whole seconds is set as LastWriteTime and is expected back
            // unchanged as Aenderungsdatum.
            DateTime datum = new DateTime(2025, 3, 4, 5, 6, 7);
            familie.LastWriteTime = datum;

            Datei.XmlErstellen(xmlDatei, familie, "2025", "1.0", "Familien");
            Datei.XmlErstellen(xmlDatei, text, "2025", "1.0", "Listen");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlDatei);
            Datei[] dateien = xmlDoc.SelectNodes("Dateien/Datei").Cast<XmlNode>().Select(Datei.XmlNodeLesen).ToArray();

            Assert.Equal(2, dateien.Length);
            Assert.Equal("Tuer.rfa", dateien[0].Name);
            Assert.Equal(".rfa", dateien[0].Typ);
            Assert.Equal("Familien", dateien[0].Ordner);
            Assert.Equal(datum, dateien[0].Aenderungsdatum);
            // Only the .rfa file is expected to be flagged AlsTxt; the .txt file is not.
            Assert.True(dateien[0].AlsTxt);
            Assert.False(dateien[1].AlsTxt);
        }
    }
}
