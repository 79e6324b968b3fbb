/*
 * Describes an installable module and moves it between objects and XML. ModulesXmlSchreiben keeps
 * a Modules list file with one Tab element and one Modul element per distinct name, using
 * XmlNodeModulesXmlSchreiben for the entry's path text. XmlNodeSchreiben writes every property as
 * an attribute and XmlNodeLesen reads them back with defaults. XmlNodeListLesen turns a node list
 * into Modul objects ordered by Sortierung. The static tab and startupXml values are the shared
 * fallbacks whenever Tab or StartupXml is null or empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZallaVo.Installer.Klassen
{
    public class Modul
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string DllDatei { get; set; }

        public int Sortierung { get; set; }

        public string Lizenz { get; set; }

        /// <summary>
        /// Fallback tab name used by the property initializer, both writers and the reader.
        /// </summary>
        static string tab = "ZallaVo";

        public string Tab { get; set; } = tab;

        /// <summary>
        /// Fallback startup file name, applied the same way as tab.
        /// </summary>
        static string startupXml = "Startup.xml";

        public string StartupXml { get; set; } = startupXml;

        /// <summary>
        /// Der Ordner, in dem die Module für das jeweilige Revit Jahr liegen.
        /// </summary>
        public string OrdnerName { get; set; }

        /// <summary>
        /// Um welches Jahr handelt es sich beim eintrag/der Datei.
        /// </summary>
        public int RevitVersion { get; set; }

        /// <summary>
        /// Ist true, für Revit.
        /// </summary>
        public bool IstModul { get; set; }

        /// <summary>
        /// Ist true für Tools.
        /// </summary>
        public bool IstBibliothek { get; set; }

        /// <summary>
        /// Ist true, wenn im Installer nicht anwählbar.
        /// </summary>
        public bool IstPflicht { get; set; }

        public string InstallerXml { get; set; }

        /// <summary>
        /// Ist true, wenn das Modul nur für Kunden zur Verfügung steht.
        /// </summary>
        public bool IstKundenModul { get; set; }

        public bool VerzeichnissLeeren { get; set; } = false;

        public static void ModulesXmlSchreiben(string xmlDatei, Modul eintrag)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode rootNode = null;

            // A missing file is created and saved at once with only the declaration and Modules
            // root, so the file exists even if a later step returns early.
            if (File.Exists(xmlDatei))
            {
                xmlDoc.Load(xmlDatei);
                rootNode = xmlDoc.SelectSingleNode("Modules");
            }
            else
            {
                // Xml-Deklaration erstellen und voranstellen
                XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
                // DocumentElement is null in a new document, and InsertBefore with a null
                // reference node appends, so the declaration becomes the first node.
                xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);

                // Rootknoten <Modules> erstellen und anhängen
                rootNode = xmlDoc.CreateElement("Modules");
                xmlDoc.AppendChild(rootNode);

                xmlDoc.Save(xmlDatei);
            }

            // Sollte wider Erwarten immer noch null sein, einfach Node erstellen
            if (rootNode == null)
            {
                rootNode = xmlDoc.CreateElement("Modules");
                xmlDoc.AppendChild(rootNode);

                xmlDoc.Save(xmlDatei);
            }

            // Only one Tab element is kept: it is added and saved only when the Modules root has
            // none, and its attribute values are fixed literals.
            XmlElement tabElement = rootNode.SelectSingleNode("Tab") as XmlElement;

            if (tabElement == null)
            {
                tabElement = xmlDoc.CreateElement("Tab");
                tabElement.SetAttribute("Name", "jalraren");
                tabElement.SetAttribute("Titel", "ZallaVo");

                rootNode.AppendChild(tabElement);

                xmlDoc.Save(xmlDatei);
            }

            // Prüfen, ob es schon ein <Modul>-Element gibt
            XmlNodeList xmlElements = rootNode.SelectNodes("Modul");

            // Entries are unique by Name, compared ordinally and case-sensitively; a match returns
            // without changes, though a Tab added above has already been saved.
            if (xmlElements != null && xmlElements.Count > 0)
            {
                // Durchsuche die vorhandenen <Modul>-Knoten
                foreach (XmlNode item in xmlElements)
                {
                    string name = item.Attributes["Name"]?.Value;

                    if (name == eintrag.Name)
                    {
                        return;
                    }
                }
            }

            // <Modul>-Element erstellen
            XmlElement moduleElement = xmlDoc.CreateElement("Modul");
            // The returned element is the same instance, filled in place.
            moduleElement = XmlNodeModulesXmlSchreiben(moduleElement, eintrag);

            // An <Modules> anhängen
            rootNode.AppendChild(moduleElement);

            xmlDoc.Save(xmlDatei);
        }

        /// <summary>
        /// Schreibt den XmlNode für die Module-Datei.
        /// </summary>
        /// <param name="modulElement">Der Node, der geschrieben wird.</param>
        /// <param name="modul">Der Eintrag für die Modulliste.</param>
        public static XmlElement XmlNodeModulesXmlSchreiben(XmlElement modulElement, Modul modul)
        {
            modulElement.SetAttribute("Name", modul.Name ?? string.Empty);
            modulElement.SetAttribute("Tab", modul.Tab ?? tab);
            modulElement.SetAttribute("KonfigXml", modul.StartupXml ?? startupXml);
            // The $(ModulRootPfad) placeholder is written literally with no separator after it;
            // e.g. OrdnerName Basis and DllDatei Basis.dll give
            // $(ModulRootPfad)Basis\Program\Basis.dll.
            modulElement.InnerText = @"$(ModulRootPfad)" + modul.OrdnerName + @"\Program\" + modul.DllDatei;

            return modulElement;
        }

        /// <summary>
        /// Schreibt den XmlNode für die Modul-Files.
        /// </summary>
        /// <param name="modulElement">Der Node, der geschrieben wird.</param>
        /// <param name="modul">Der Eintrag für die Modulliste.</param>
        public static XmlElement XmlNodeSchreiben(XmlElement modulElement, Modul modul)
        {
            // Writes the same attribute set that XmlNodeLesen reads; bools become True or False,
            // which bool.TryParse accepts back, and null strings become empty.
            modulElement.SetAttribute("Id", modul.Id.ToString());
            modulElement.SetAttribute("Name", modul.Name ?? string.Empty);
            modulElement.SetAttribute("Tab", modul.Tab ?? tab);
            modulElement.SetAttribute("StartupXml", modul.StartupXml ?? startupXml);
            modulElement.SetAttribute("DllDatei", modul.DllDatei ?? string.Empty);
            modulElement.SetAttribute("Sortierung", modul.Sortierung.ToString());
            modulElement.SetAttribute("Lizenz", modul.Lizenz ?? string.Empty);
            modulElement.SetAttribute("OrdnerName", modul.OrdnerName ?? string.Empty);
            modulElement.SetAttribute("RevitVersion", modul.RevitVersion.ToString());
            modulElement.SetAttribute("IstModul", modul.IstModul.ToString());
            modulElement.SetAttribute("IstBibliothek", modul.IstBibliothek.ToString());
            modulElement.SetAttribute("IstPflicht", modul.IstPflicht.ToString());
            modulElement.SetAttribute("InstallerXml", modul.InstallerXml ?? string.Empty);
            modulElement.SetAttribute("IstKundenModul", modul.IstKundenModul.ToString());

            return modulElement;
        }

        /// <summary>
        /// Liest die Module-Datei.
        /// </summary>
        /// <param name="xmlNodeList">Die Liste der Modul-Datei-Knoten.</param>
        public static List<Modul> XmlNodeListLesen(XmlNodeList xmlNodeList)
        {
            // A null or empty node list yields null, not an empty list.
            if (xmlNodeList == null || !(xmlNodeList.Count > 0))
            {
                return null;
            }

            // OrderBy below is stable, so entries with equal Sortierung keep document order, and a
            // missing or unparsable Sortierung reads as 0 and sorts ahead of all positive values.
            List<Modul> liste = new List<Modul>();

            foreach (XmlNode node in xmlNodeList)
            {
                Modul eintrag = XmlNodeLesen(node);

                // Nodes that XmlNodeLesen rejects are skipped rather than added as null.
                if (eintrag != null)
                {
                    liste.Add(eintrag);
                }
            }

            // Sortiert anhand des Sortierungs-Values.
            return liste.OrderBy(x => x.Sortierung).ToList();
        }

        public static Modul XmlNodeLesen(XmlNode node)
        {
            // A null node or one without attributes is logged and returns null, which
            // XmlNodeListLesen filters out.
            if (node == null || node.Attributes == null)
            {
                MainWindow.TextBox.AppendText("Fehler: node == null || node.Attributes == null");
                return null;
            }

            Modul eintrag = new Modul
            {
                Id = ToInt32(Attribute("Id")),
                Name = Attribute("Name"),

                Tab = Attribute("Tab", tab),

                StartupXml = Attribute("StartupXml", startupXml),

                DllDatei = Attribute("DllDatei"),
                Sortierung = ToInt32(Attribute("Sortierung")),
                Lizenz = Attribute("Lizenz"),
                OrdnerName = Attribute("OrdnerName"),
                RevitVersion = ToInt32(Attribute("RevitVersion")),
                IstModul = ToBoolean(Attribute("IstModul")),
                IstBibliothek = ToBoolean(Attribute("IstBibliothek")),
                IstPflicht = ToBoolean(Attribute("IstPflicht")),
                InstallerXml = Attribute("InstallerXml"),
                IstKundenModul = ToBoolean(Attribute("IstKundenModul"))
            };

            // Attribute returns its default only when the attribute is absent; a present but empty
            // Tab or StartupXml comes back as an empty string, so it is replaced here.
            if(string.IsNullOrEmpty(eintrag.Tab))
            {
                eintrag.Tab = tab;
            }

            if(string.IsNullOrEmpty(eintrag.StartupXml))
            {
                eintrag.StartupXml = startupXml;
            }

            return eintrag;

            string Attribute(string name, string defaultValue = "")
            {
                return node.Attributes[name] != null ? node.Attributes[name].Value : defaultValue;
            }

            // Missing or non-numeric values read as 0, e.g. Id="x" gives Id 0.
            int ToInt32(string value, int defaultValue = 0)
            {
                return int.TryParse(value, out int result) ? result : defaultValue;
            }

            bool ToBoolean(string value, bool defaultValue = false)
            {
                return bool.TryParse(value, out bool result) ? result : defaultValue;
            }
        }
    }
}
