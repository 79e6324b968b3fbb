/*
 * Keeps an XML list of files with their metadata and downloads files over HTTP. XmlErstellen
 * appends one Datei element per call to a local list, creating the document and its Dateien root
 * on first use. XmlDateiLesen fetches such a list from a URL and turns each element into a Datei
 * through XmlNodeLesen. DateiHerunterladen saves one file to disk and reports failures by
 * incrementing Updater.Fehler rather than throwing, while progress and errors go to
 * MainWindow.TextBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace ZallaVo.Installer.Klassen
{
    public class Datei
    {
        public string Name { get; set; }

        public string Typ { get; set; }

        public string Version { get; set; }

        public bool AlsTxt { get; set; } = false;

        public DateTime Aenderungsdatum { get; set; }

        public string Ordner { get; set; }


        /// <summary>
        /// Erstellt eine Liste der übertragenen Dateien.
        /// </summary>
        /// <param name="xmlDatei">Wo wird die Datei gespeichert.</param>
        /// <param name="dateiInfo">DateiInformationen der Datei.</param>
        /// <param name="revitVersion">Revit-Version: 2024, 2025, 2026, etc.</param>
        /// <param name="ordner">Ordner der Datei.</param>
        /// <param name="alsTxt">Rfa-Dateien müssen als txt-Datei heruntergeladen werden.</param>
        public static void XmlErstellen(string xmlDatei, FileInfo dateiInfo, string revitVersion, string programVersion, string ordner, bool ueberschreiben = true, bool alsTxt = false)
        {
            XmlDocument XmlDoc = new XmlDocument();
            XmlElement rootElement = null;
            XmlElement newElement;

            // An existing list is extended, so each call adds one entry and earlier entries stay;
            // no check is made for an entry with the same name.
            if (File.Exists(xmlDatei))
            {
                XmlDoc.Load(xmlDatei);
                rootElement = XmlDoc.SelectSingleNode("Dateien") as XmlElement;
            }
            else
            {
                // The declaration is appended before the root is created, which keeps it as the
                // first node of a new file.
                XmlDeclaration xmldecl = XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                XmlDoc.AppendChild(xmldecl);
            }

            if (rootElement == null)
            {
                rootElement = XmlDoc.CreateElement("Dateien");
                XmlDoc.AppendChild(rootElement);
            }

            newElement = XmlDoc.CreateElement("Datei");
            newElement.SetAttribute("Name", dateiInfo.Name);
            newElement.SetAttribute("Typ", dateiInfo.Extension);
            // This sortable format is what XmlNodeLesen later parses back with DateTime.TryParse.
            newElement.SetAttribute("Aenderungsdatum", dateiInfo.LastWriteTime.ToString("yyyy-MM-ddTHH:mm:ss"));
            newElement.SetAttribute("Ordner", ordner);

            // Revit family, project and region files are forced to AlsTxt whatever was passed; the
            // comparison is case-sensitive, so e.g. ".RFA" keeps the passed value.
            if (dateiInfo.Extension == ".rfa" || dateiInfo.Extension == ".rvt" || dateiInfo.Extension == ".region")
            {
                alsTxt = true;
            }

            newElement.SetAttribute("AlsTxt", alsTxt.ToString());

            // Version holds the last write time in the current culture's short date format, not a
            // program version number.
            newElement.SetAttribute("Version", dateiInfo.LastWriteTime.ToShortDateString());

            rootElement.AppendChild(newElement);

            XmlDoc.Save(xmlDatei);
        }

        public static async Task<List<Datei>> XmlDateiLesen(string datei)
        {
            V2.Logging.Schreiben("url: " + datei);

            MainWindow.TextBox.AppendText("Informationen herunterladen");

            // Datei herunterladen
            Stream daten;
            // The whole file is read while the client is open, so Load reads it from memory.
            using (HttpClient client = new HttpClient())
            {
                // Download errors are logged and turned into a null result; they are not rethrown.
                try
                {
                    daten = new MemoryStream(await client.GetByteArrayAsync(datei));

                    MainWindow.TextBox.AppendText(" - Datei erfolgreich heruntergeladen und gespeichert." + Environment.NewLine);
                }
                catch (HttpRequestException httpEx)
                {
                    MainWindow.TextBox.AppendText(" - Fehler beim Herunterladen der Datei: " + httpEx.Message + Environment.NewLine);

                    return null;
                }
                catch (Exception ex)
                {
                    MainWindow.TextBox.AppendText(" - Ein unerwarteter Fehler ist aufgetreten: " + ex.Message + Environment.NewLine);
                    return null;
                }
            }

            // Die XML-Datei lesen
            XmlDocument xmlDoc = new XmlDocument();
            // Parsing lies outside the try, so malformed XML raises an XmlException to the caller
            // instead of returning null.
            xmlDoc.Load(daten);

            // Zum Root-Knoten navigieren
            XmlNode rootNode = xmlDoc.SelectSingleNode("Dateien");

            // A document whose root is not Dateien yields null, while a Dateien element with no
            // children yields an empty list.
            if (rootNode == null)
            {
                return null;
            }

            // Über alle „Datei“-Elemente laufen
            XmlNodeList dateiNodeListe = rootNode.SelectNodes("Datei");
            
            if(dateiNodeListe == null)
            {
                return null;
            }

            List<Datei> liste = new List<Datei>();

            foreach (XmlNode node in dateiNodeListe)
            {
                var eintrag = XmlNodeLesen(node);

                liste.Add(eintrag);
            }

            return liste;
        }

        public static Datei XmlNodeLesen(XmlNode node)
        {
            // Missing attributes become empty strings, an unparsable date becomes
            // DateTime.MinValue and any text other than a true/false value gives AlsTxt false, so
            // a malformed entry still produces a Datei.
            Datei eintrag = new Datei
            {
                Name = Attribute("Name"),
                Typ = Attribute("Typ"),
                Aenderungsdatum = ToDateTime(Attribute("Aenderungsdatum")),
                Ordner = Attribute("Ordner"),
                AlsTxt = ToBoolean(Attribute("AlsTxt")),
                Version = Attribute("Version")
            };

            return eintrag;

            string Attribute(string name, string defaultValue = "")
            {
                return node.Attributes[name] != null ? node.Attributes[name].Value : defaultValue;
            }

            DateTime ToDateTime(string value)
            {
                if (DateTime.TryParse(value, out DateTime result))
                    return result;

                return DateTime.MinValue;
            }

            bool ToBoolean(string value)
            {
                if (bool.TryParse(value, out bool result))
                    return result;

                return false;
            }
        }

        /// <summary>
        /// The whole body is downloaded into memory before writing, and any existing file at
        /// zielDatei is replaced.
        /// </summary>
        public static async Task DateiHerunterladen(string quellUrl, string zielDatei)
        {
            MainWindow.TextBox.AppendText("Datei wird heruntergeladen: " + zielDatei);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    byte[] fileBytes = await client.GetByteArrayAsync(quellUrl);

                    File.WriteAllBytes(zielDatei, fileBytes);

                    MainWindow.TextBox.AppendText(" - Heruntergeladen" + Environment.NewLine);
                }
                catch (HttpRequestException httpEx)
                {
                    // Failures are counted on the shared Updater.Fehler and logged but not
                    // rethrown, so a caller awaiting this method sees completion either way and
                    // must check the counter.
                    Updater.Fehler++;
                    MainWindow.TextBox.AppendText(" - Fehler beim Herunterladen der Datei: " + httpEx.Message + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Updater.Fehler++;
                    MainWindow.TextBox.AppendText(" - Ein unerwarteter Fehler ist aufgetreten: " + ex.Message + Environment.NewLine);
                }
            }
        }
    }
}
