/*
 * Describes one module folder and stores such records as Ordner elements in an XML file under a
 * ModulOrdnerList root. Every operation loads the whole file and works on it in memory; Insert and
 * Update then save it back, so each call sees the saves made before it. Records are found by
 * comparing the text of their Id child with the Guid's default string form.
 */
using System;
using System.Xml;

namespace ZallaVo.Installer.V2
{
    public class Modul_Ordner
    {
        public Guid Id { get; set; }

        public string OrdnerName { get; set; }

        public int? ModulFk { get; set; }

        public int? DateiAnzahl { get; set; }

        public int? DateiGroeße { get; set; }

        public DateTime? DateiDatum { get; set; }

        public bool? Bereinigen { get; set; }

        private static string _xmlFilePath = "";

        private static string NodeName = "Ordner";

        /// <summary>
        /// Returns null when no Ordner has a matching Id. The match is on exact text, so an Id
        /// stored in upper case or with braces is not found. OrdnerName must be present, while
        /// missing or unparsable numbers and dates come back as null.
        /// </summary>
        public Modul_Ordner GetById(Guid id)
        {
            var doc = new XmlDocument();
            doc.Load(_xmlFilePath);

            string xpath = $"/ModulOrdnerList/{NodeName}[Id='{id}']";
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node == null) return null;

            return new Modul_Ordner
            {
                Id = Guid.Parse(node.SelectSingleNode("Id").InnerText),
                OrdnerName = node.SelectSingleNode("OrdnerName").InnerText,
                ModulFk = TryParseInt(node.SelectSingleNode("ModulFk")?.InnerText),
                DateiAnzahl = TryParseInt(node.SelectSingleNode("DateiAnzahl")?.InnerText),
                DateiGroeße = TryParseInt(node.SelectSingleNode("DateiGroeße")?.InnerText),
                DateiDatum = TryParseDate(node.SelectSingleNode("DateiDatum")?.InnerText),
            };
        }

        /// <summary>
        /// Appends to whatever the root element is, without checking for an existing Id. With
        /// duplicates, GetById and Update use the first match in document order. Null values are
        /// written as empty elements, which read back as null.
        /// </summary>
        public void Insert(Modul_Ordner ordner)
        {
            var doc = new XmlDocument();
            doc.Load(_xmlFilePath);

            XmlElement root = doc.DocumentElement;
            XmlElement newNode = doc.CreateElement(NodeName);

            CreateChild(newNode, "Id", ordner.Id.ToString());
            CreateChild(newNode, "OrdnerName", ordner.OrdnerName);
            CreateChild(newNode, "ModulFk", ordner.ModulFk?.ToString());
            CreateChild(newNode, "DateiAnzahl", ordner.DateiAnzahl?.ToString());
            CreateChild(newNode, "DateiGroeße", ordner.DateiGroeße?.ToString());
            CreateChild(newNode, "DateiDatum", ordner.DateiDatum?.ToString("o")); // ISO 8601 Format

            root.AppendChild(newNode);
            doc.Save(_xmlFilePath);
        }

        /// <summary>
        /// Writes every field except Id, which serves as the key. UpdateChild adds any children
        /// missing from the stored node. A missing record throws InvalidOperationException and
        /// leaves the file unchanged.
        /// </summary>
        public void Update(Modul_Ordner ordner)
        {
            var doc = new XmlDocument();
            doc.Load(_xmlFilePath);

            string xpath = $"/ModulOrdnerList/{NodeName}[Id='{ordner.Id}']";
            XmlNode node = doc.SelectSingleNode(xpath);
            if (node == null) throw new InvalidOperationException("Eintrag nicht gefunden.");

            UpdateChild(node, "OrdnerName", ordner.OrdnerName);
            UpdateChild(node, "ModulFk", ordner.ModulFk?.ToString());
            UpdateChild(node, "DateiAnzahl", ordner.DateiAnzahl?.ToString());
            UpdateChild(node, "DateiGroeße", ordner.DateiGroeße?.ToString());
            UpdateChild(node, "DateiDatum", ordner.DateiDatum?.ToString("o"));

            doc.Save(_xmlFilePath);
        }

        private void CreateChild(XmlElement parent, string name, string value)
        {
            XmlElement el = parent.OwnerDocument.CreateElement(name);
            el.InnerText = value ?? string.Empty;
            parent.AppendChild(el);
        }

        private void UpdateChild(XmlNode parent, string name, string value)
        {
            XmlElement el = (XmlElement)parent.SelectSingleNode(name);
            if (el != null)
                el.InnerText = value ?? string.Empty;
            else
                CreateChild((XmlElement)parent, name, value); // fallback
        }

        /// <summary>
        /// Both null and empty text give null, since int.TryParse fails on them.
        /// </summary>
        private int? TryParseInt(string text)
        {
            if (int.TryParse(text, out int result))
                return result;
            return null;
        }

        /// <summary>
        /// Parses with the current culture. The round-trip "o" strings written by Insert and Update
        /// are accepted.
        /// </summary>
        private DateTime? TryParseDate(string text)
        {
            if (DateTime.TryParse(text, out DateTime result))
                return result;
            return null;
        }
    }
}
