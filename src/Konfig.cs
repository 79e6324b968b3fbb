/*
 * Holds the installer's static settings and paths, loads a remote configuration XML into version
 * and module lists, and writes the Revit add-in manifest and a per-version Config.xml.
 * KonfigXmlLesen gets an in-memory stream from KonfigXmlHerunterladen, stops quietly when that is
 * null, and hands the Version and Modul nodes to Version2 and Modul for parsing. VersionsPfad and
 * ProgrammDLL are recomputed on every read, so they follow later changes to RevitVersion.
 * KonfigXmlUrl and AddinDatei are fixed once, when the type is initialized, from the values
 * UpdateRootUrl and RevitVersion hold at that moment.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows;
using System.Xml;
using System.Linq.Expressions;

namespace ZallaVo.Installer
{
    internal class Konfig
    {
        internal static readonly int StartJahr = 2023;
        internal static readonly int EndJahr = 2026;

        internal static string RevitVersion { get; set; } = "2025";

        internal static string UpdateRootUrl = "https://downloads.hersteller.example/Tools/";
        internal static string KonfigXmlUrl = UpdateRootUrl + "Konfig.xml";

        /// <summary>
        /// Stay null until KonfigXmlLesen gets through every check; a failed download or missing
        /// nodes leaves the previous values in place.
        /// </summary>
        internal static List<Version2> VersionsListe;
        internal static List<Modul> ModulListe;

        /// <summary>
        /// Two levels above the running assembly's file, so an assembly at Root\Bin\Setup.dll gives
        /// Root as the installation root.
        /// </summary>
        internal static string InstallationsRootOrdner { get; set; } = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        internal static string VersionsPfad => Path.Combine(InstallationsRootOrdner, RevitVersion);
        internal static string ProgrammDLL => Path.Combine(VersionsPfad, "Program", "Zallavo.Revit.dll");

        /// <summary>
        /// Static initializers run in textual order, so this uses RevitVersion's initial "2025";
        /// assigning RevitVersion later does not move this path.
        /// </summary>
        internal static string AddinDatei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Autodesk\Revit\Addins", Konfig.RevitVersion, "ZallaVo.Revit.addin");

        internal static async Task KonfigXmlLesen()
        {
            System.IO.Stream xmlDoc = await KonfigXmlHerunterladen();
            if (xmlDoc == null) return;

            XmlDocument konfigXml = new XmlDocument();
            // Parsing needs no rewind, because the stream is a fresh MemoryStream positioned at
            // its start.
            konfigXml.Load(xmlDoc);

            XmlNode? rootNode = konfigXml.SelectSingleNode("Konfig");
            if (rootNode == null)
            {
                MessageBox.Show("Rootnode der Konfig ist nicht vorhanden!");
                return;
            }
            XmlNodeList? versionNodeListe = rootNode.SelectNodes("Version");
            XmlNodeList? modulNodeListe = rootNode.SelectNodes("Modul");
            if (versionNodeListe == null || modulNodeListe == null)
            {
                MessageBox.Show("Keine Versionen der Konfig vorhanden!");
                return;
            }

            VersionsListe = Version2.XmlNodeListLesen(versionNodeListe);
            ModulListe = Modul.XmlNodeListLesen(modulNodeListe);
        }

        /// <summary>
        /// Reads the whole response into memory and returns it as a stream; on any error it shows a
        /// message box and returns null, which callers treat as "nothing to read".
        /// </summary>
        internal static async Task<System.IO.Stream> KonfigXmlHerunterladen()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    System.IO.Stream daten = new MemoryStream(await client.GetByteArrayAsync(KonfigXmlUrl));

                    System.Console.WriteLine("Datei erfolgreich heruntergeladen und gespeichert.");
                    return daten;
                }
                catch (HttpRequestException e)
                {
                    MessageBox.Show($"Fehler beim Herunterladen der Datei: {e.Message}");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ein unerwarteter Fehler ist aufgetreten: {ex.Message}");
                }
            }

            return null;
        }

        internal static void AddinDateiInstallieren()
        {
            // Any existing manifest is removed first, so each call writes the file from scratch.
            if (File.Exists(AddinDatei))
            {
                File.Delete(AddinDatei);
            }

            XmlDocument neuesXml = new XmlDocument();
            XmlElement revitAddins = neuesXml.CreateElement("RevitAddIns");
            neuesXml.AppendChild(revitAddins);

            XmlElement addIn = neuesXml.CreateElement("AddIn");
            addIn.SetAttribute("Type", "Application");
            revitAddins.AppendChild(addIn);

            XmlElement name = neuesXml.CreateElement("Name");
            name.InnerText = "ZallaVo - Tools for Revit";
            addIn.AppendChild(name);

            XmlElement assembly = neuesXml.CreateElement("Assembly");
            // The path is taken from the current RevitVersion at call time, while the target file
            // keeps the path fixed at initialization.
            assembly.InnerText = ProgrammDLL;
            addIn.AppendChild(assembly);

            XmlElement fullClassName = neuesXml.CreateElement("FullClassName");
            fullClassName.InnerText = "Zallavo.Revit.Applikation";
            addIn.AppendChild(fullClassName);

            XmlElement clientId = neuesXml.CreateElement("ClientId");
            clientId.InnerText = "37a04848-d5d4-4278-84f7-cb39a955bab8";
            addIn.AppendChild(clientId);

            XmlElement vendorId = neuesXml.CreateElement("VendorId");
            vendorId.InnerText = "ZallaVo";
            addIn.AppendChild(vendorId);

            XmlElement vendorDescription = neuesXml.CreateElement("VendorDescription");
            vendorDescription.InnerText = @"ZallaVo Gmbh/SRL, https://www.hersteller.example";
            addIn.AppendChild(vendorDescription);

            neuesXml.Save(AddinDatei);
        }

        /// <summary>
        /// Makes sure Root\version\Config\Config.xml exists, reporting progress to
        /// MainWindow.TextBox before and after.
        /// </summary>
        internal static void ConfigXmlInstallieren(string revitVersion)
        {
            string pfadVersion = Path.Combine(InstallationsRootOrdner, revitVersion, "Config");
            string pfadXml = Path.Combine(pfadVersion, "Config.xml");

            MainWindow.TextBox.AppendText("Config.xml wird erstellt: " + pfadXml + Environment.NewLine);
            if (Directory.Exists(pfadVersion) == false)
            {
                Directory.CreateDirectory(pfadVersion);
            }

            XmlDocument neuesXml = new XmlDocument();
            XmlNode konfigNode = null;

            // An existing file with a Config root is loaded and saved back without changes.
            if (File.Exists(pfadXml))
            {
                neuesXml.Load(pfadXml);
                konfigNode = neuesXml.SelectSingleNode("Config");
            }

            // A new document gets an XML declaration and an empty Config root before it is saved.
            if (konfigNode == null)
            {
                XmlDeclaration xmldecl = neuesXml.CreateXmlDeclaration("1.0", "UTF-8", null);
                neuesXml.AppendChild(xmldecl);

                konfigNode = neuesXml.CreateElement("Config");
                neuesXml.AppendChild(konfigNode);
            }

            neuesXml.Save(pfadXml);

            MainWindow.TextBox.AppendText("Config.xml wurde erstellt: " + Environment.NewLine);
        }
    }
}
