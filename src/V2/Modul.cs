/*
 * Module data types. Modul holds a plugin entry with a default tab and startup file, and
 * ModulAuswahl is a selectable row with a name and a human-readable download size. XmlNodeLesen
 * turns a module node into such a row and returns null for mandatory modules. DemoDaten supplies
 * three fixed rows.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace ZallaVo.Installer.V2
{
    internal class Modul
    {
        public string Name { get; set; }
        public string Tab { get; set; } = "ZallaVo";
        public string DllDatei { get; set; }
        public string KonfigXml { get; set; } = "Startup.xml";
    }

    internal class ModulAuswahl
    {
        public bool AW { get; set; } = true;
        public string Name { get; set; }
        public string Lizenz { get; set; }

        public string DownloadGroesse { get; set; }

        internal static List<ModulAuswahl> DemoDaten()
        {
            List<ModulAuswahl> liste = new List<ModulAuswahl>();

            liste.Add(new ModulAuswahl() { AW = true, Name = "Basic", DownloadGroesse = "1,50 MB" });
            liste.Add(new ModulAuswahl() { AW = true, Name = "GIS", DownloadGroesse = "1,50 MB" });
            liste.Add(new ModulAuswahl() { AW = true, Name = "Basic 2", DownloadGroesse = "1,50 MB" });

            return liste;
        }

        internal static ModulAuswahl XmlNodeLesen(XmlNode node)
        {

            bool ispflicht;
            // Only an attribute that parses as true excludes the module. A missing or unparsable
            // IstPflicht keeps it.
            if ((bool.TryParse(node.Attributes["IstPflicht"]?.Value, out ispflicht)) && ispflicht) // Prüft ob es eine Pflicht ist
            {
                return null;
            }
            else
            {
                ModulAuswahl modul = new ModulAuswahl
                {
                    Name = node.Attributes["Name"]?.Value,
                };

                // Ordner aus dem Node holen
                XmlNodeList ordnerNodeListe = node.SelectNodes("Ordner");

                // A node without Ordner children returns a row whose DownloadGroesse stays null.
                if (ordnerNodeListe == null || ordnerNodeListe.Count == 0)
                {
                    return modul;
                }

                double DateiGroesse = 0.0;

                // Durch die Ordner iterieren
                foreach (XmlNode ordnerNode in ordnerNodeListe)
                {
                    double newDateiGroesse;
                    // Missing or unparsable sizes add nothing. Parsing follows the current
                    // culture.
                    if (double.TryParse(ordnerNode.Attributes["DateiGroesse"]?.Value, out newDateiGroesse))
                    {
                        DateiGroesse = DateiGroesse + newDateiGroesse;
                    }
                }

                Debug.WriteLine(DateiGroesse);

                // The sum is treated as bytes. Anything below 1024, including 0, shows "1 kB".
                // 1536 gives 1,5 kB and 3145728 gives 3 MB, using the current culture's decimal
                // separator.
                if (DateiGroesse < 1024)
                {
                    modul.DownloadGroesse = "1 kB";
                }
                else if (DateiGroesse < 1024 * 1024)
                {
                    modul.DownloadGroesse = $"{Math.Round(DateiGroesse / 1024, 2)} kB";
                }
                else
                {
                    modul.DownloadGroesse = $"{Math.Round(DateiGroesse / (1024 * 1024), 2)} MB";
                }

                return modul;
            }
        }
    }
}
