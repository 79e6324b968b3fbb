/*
 * Records which program version was installed for which Revit version, and into which folder, in a
 * Konfig XML file. KonfigXmlSchreiben appends one Version element per distinct RevitVersion and
 * ProgramVersion pair. XmlNodeListLesen reads such elements back through XmlNodeLesen, newest
 * program version first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZallaVo.Installer.Klassen
{
    public class Version2
    {
        public string RevitVersion { get; set; }

        public string ProgramVersion { get; set; }

        public string ZielOrdner { get; set; }

        public static void KonfigXmlSchreiben(string xmlDatei, Version2 eintrag)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode rootNode = null;

            // A missing file is created and saved with only the declaration and Konfig root before
            // the entry is added.
            if (File.Exists(xmlDatei))
            {
                xmlDoc.Load(xmlDatei);
                rootNode = xmlDoc.SelectSingleNode("Konfig");
            }
            else
            {
                // Xml-Deklaration erstellen und voranstellen
                XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
                xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);

                // Rootknoten <Konfig> erstellen und anhängen
                rootNode = xmlDoc.CreateElement("Konfig");
                xmlDoc.AppendChild(rootNode);

                xmlDoc.Save(xmlDatei);
            }

            // Sollte wider Erwarten immer noch null sein, einfach Node erstellen
            if (rootNode == null)
            {
                rootNode = xmlDoc.CreateElement("Konfig");
                xmlDoc.AppendChild(rootNode);

                xmlDoc.Save(xmlDatei);
            }

            // Prüfen, ob es schon ein <Version>-Element gibt
            XmlNodeList xmlElements = rootNode.SelectNodes("Version");

            // The pair is the key: ZielOrdner is not compared, so calling again with the same pair
            // and a different ZielOrdner leaves the stored folder unchanged.
            if (xmlElements != null && xmlElements.Count > 0)
            {
                // Durchsuche die vorhandenen <Version>-Knoten
                foreach (XmlNode item in xmlElements)
                {
                    string revitVersion = item.Attributes["RevitVersion"]?.Value;
                    string programVersion = item.Attributes["ProgramVersion"]?.Value;

                    // A null value in eintrag matches a missing attribute, since both sides are
                    // then null.
                    if (revitVersion == eintrag.RevitVersion && programVersion == eintrag.ProgramVersion)
                    {
                        return;
                    }
                }
            }

            // <Version>-Element erstellen
            XmlElement moduleElement = xmlDoc.CreateElement("Version");

            // Null values are stored as empty attributes, which XmlNodeLesen later returns as
            // empty strings rather than null.
            moduleElement.SetAttribute("RevitVersion", eintrag.RevitVersion ?? string.Empty);
            moduleElement.SetAttribute("ProgramVersion", eintrag.ProgramVersion ?? string.Empty);
            moduleElement.SetAttribute("ZielOrdner", eintrag.ZielOrdner ?? string.Empty);

            // An <Konfig> anhängen
            rootNode.AppendChild(moduleElement);

            xmlDoc.Save(xmlDatei);
        }

        /// <summary>
        /// Liest die Versions-Datei.
        /// </summary>
        /// <param name="nodes">Die Liste der Versions-Datei-Knoten.</param>
        public static List<Version2> XmlNodeListLesen(XmlNodeList nodes)
        {
            // A null or empty node list yields null rather than an empty list.
            if (nodes == null || !(nodes.Count > 0))
            {
                return null;
            }

            // The sort below compares parsed System.Version values, so 1.10.0 ranks above 1.9.2
            // although a plain string comparison would reverse them; text that does not parse maps
            // to null, which ranks below every parsed version in descending order, and ties fall
            // back to the raw text, descending.
            List<Version2> liste = new List<Version2>();

            foreach (XmlNode node in nodes)
            {
                Version2 element = XmlNodeLesen(node);

                if (element != null)
                {
                    liste.Add(element);
                }
            }

            // Absteigend nach ProgramVersion sortiert.
            return liste.OrderByDescending(x => System.Version.TryParse(x.ProgramVersion, out System.Version v) ? v : null).ThenByDescending(x => x.ProgramVersion).ToList();
        }

        public static Version2 XmlNodeLesen(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            Version2 eintrag = new Version2
            {
                RevitVersion = Attribute("RevitVersion"),
                ProgramVersion = Attribute("ProgramVersion"),
                ZielOrdner = Attribute("ZielOrdner")
            };

            return eintrag;

            // Unlike the readers in Modul and Datei, a missing attribute gives null, not an empty
            // string.
            string Attribute(string name)
            {
                return node.Attributes[name]?.Value;
            }
        }
    }
}
