/*
 * Builds and locates the per-version add-in manifest that Revit loads from the user's roaming
 * application data folder. AddinSchreiben serializes a RevitAddIns wrapper holding one AddIn into
 * that file, with Assembly pointing at the installed DLL, and RevitAddinPruefen reports whether
 * the file exists. RevitVersion.VersionsListeLesen reads the Assembly element back to recover the
 * install root, so the folder layout used here must stay in step with its walk up three
 * directories.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ZallaVo.Installer.Klassen
{
    /// <summary>
    /// XmlSerializer maps this wrapper to the manifest's root element, with the single AddIn as its
    /// child element.
    /// </summary>
    [XmlRoot("RevitAddIns")]
    public class RevitAddIns
    {
        [XmlElement("AddIn")]
        public AddIn AddIn { get; set; }
    }

    public class AddIn
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Assembly")]
        public string Assembly { get; set; }

        [XmlElement("FullClassName")]
        public string FullClassName { get; set; }

        [XmlElement("ClientId")]
        public string ClientId { get; set; }

        [XmlElement("VendorId")]
        public string VendorId { get; set; }

        [XmlElement("VendorDescription")]
        public string VendorDescription { get; set; }

        private readonly static string AddinDateiName = "ZallaVo.Revit.addin";

        /// <summary>
        /// Ermittelt den Pfad dieser Datei im %APPDATA%\Autodesk\Revit\Addins\2025.
        /// </summary>
        internal static string RevitAddinDatei(int version)
        {
            // The year becomes a folder name, e.g. 2025 gives ...\Autodesk\Revit\Addins\2025\
            // followed by the manifest file name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version.ToString(), AddinDateiName);
        }

        public static bool RevitAddinPruefen(int version)
        {
            return File.Exists(RevitAddinDatei(version));
        }

        public static bool RevitAddinPruefen(string version)
        {
            // %APPDATA%\Autodesk\Revit\Addins\2025
            string revitAddinDatei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version, AddinDateiName);

            return File.Exists(revitAddinDatei);
        }

        /// <summary>
        /// Die AddIn-Datei in den Ordner %APPDATA%\Autodesk\Revit\Addins\2025 schreiben.
        /// </summary>
        /// <param name="version">Revit-Version 2025, 2026, etc.</param>
        /// <param name="rootOrdner">Wo liegen die Programm-Dateien.</param>
        public static void AddinSchreiben(string version, string rootOrdner)
        {
            // The DLL must sit at rootOrdner\version\Program, because RevitVersion later strips
            // three path levels from this value to get rootOrdner back.
            string AddinDll = Path.Combine(rootOrdner, version, "Program", "Zallavo.Revit.dll");

            // Without the DLL nothing is written, so RevitAddinPruefen stays false for this
            // version if no manifest existed before.
            if (!File.Exists(AddinDll))
            {
                MainWindow.TextBox?.AppendText("Datei existiert nicht: " + AddinDll);
                System.Windows.MessageBox.Show("Datei existiert nicht: " + AddinDll);
                return;
            }

            // Revit Addin-Datei schreiben
            string revitAddinDatei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version, AddinDateiName);
            RevitAddIns addIn = new RevitAddIns
            {
                AddIn = new AddIn
                {
                    Type = "Application",
                    Name = "ZallaVo Revit Tools " + DateTime.Now.Year.ToString(),
                    Assembly = AddinDll,
                    FullClassName = "Zallavo.Revit.Applikation",
                    ClientId = "7dc58d74-7623-49f8-8baa-49eeabc74667",
                    VendorId = "ZallaVo",
                    VendorDescription = "ZallaVo Gmbh/SRL, https://www.zallavo.example"
                }
            };

            XmlSerializer serializer = new XmlSerializer(typeof(RevitAddIns));

            // FileMode.Create replaces an existing manifest, so rerunning for the same version
            // overwrites it; the Addins\version folder is not created here and must already exist.
            using (FileStream fileStream = new FileStream(revitAddinDatei, FileMode.Create))
            {
                serializer.Serialize(fileStream, addIn);
            }
        }
    }
}
