/*
 * Finds the Revit versions installed for the current user and gathers per-version install state.
 * VersionsListeLesen checks a window of years for a Revit.ini, reads the user name from its
 * Partitions section to look for a matching license file, and reads an existing add-in manifest to
 * recover the tools folder. OrdnerErstellen gives each year a fresh, empty working folder under
 * Konfig.TempPfad.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml;

namespace ZallaVo.Installer.V2
{
    internal class RevitVersion
    {
        private readonly static HttpClient _httpClient = new HttpClient();

        public int Version { get; set; }

        public string AutodeskId { get; set; } = string.Empty;

        public bool LizenzVorhanden { get; set; } = false;

        /// <summary>
        /// True exactly when VersionsListeLesen found a tools folder in this year's add-in
        /// manifest.
        /// </summary>
        public bool ToolsVorhanden { get { return ToolsOrdner != string.Empty; } }

        public string ToolsOrdner { get; set; } = string.Empty;

        /// <summary>
        /// The root URL is concatenated without adding a separator, so it needs its own trailing
        /// slash; for 2025, XmlUrl becomes root + 2025/2025.xml.
        /// </summary>
        public string JahrUrl { get { return Konfig.UpdateRootUrl + Version.ToString() + "/"; } }

        public string XmlUrl { get { return JahrUrl + Version.ToString() + ".xml"; } }

        public DateTime VersionsDatum { get; set; }

        internal static List<RevitVersion> VersionsListeLesen()
        {
            int jahr = DateTime.Now.Year;

            List<RevitVersion> versions = new List<RevitVersion>();

            // Four candidate years: two before the current year, the current one and the next;
            // years without a Revit.ini are left out of the result.
            for (int i = jahr - 2; i <= jahr + 1; i++)
            {
                string revitIniPfad = Path.Combine(Konfig.AppdataPfad, $"Autodesk Revit {i}", "Revit.ini");

                if (!File.Exists(revitIniPfad))
                {
                    continue;
                }

                RevitVersion revitVersion = new RevitVersion();
                revitVersion.Version = i;
                revitVersion.AutodeskId = IniReader.ReadValue("Partitions", "Username", revitIniPfad);

                if (!string.IsNullOrEmpty(revitVersion.AutodeskId))
                {
                    // The license counts as present only if a .lic file named after that user name
                    // exists under the roaming application data folder.
                    string licDatei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZallaVo", "Lic", revitVersion.AutodeskId + ".lic");

                    if (File.Exists(licDatei))
                    {
                        revitVersion.LizenzVorhanden = true;
                    }
                }

                // ToolsOrdner stays empty, and so ToolsVorhanden stays false, unless an add-in
                // file from an earlier install exists for this year.
                if (AddIn.RevitAddinPruefen(i))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // A malformed manifest makes Load throw, which is not caught here.
                    xmlDocument.Load(AddIn.RevitAddinDatei(i));
                    XmlNode xmlNodeAssembly = xmlDocument.SelectSingleNode("//RevitAddIns/AddIn/Assembly");
                    
                    if (xmlNodeAssembly != null)
                    {
                        // Walks up three levels from the DLL path written by AddinSchreiben. From
                        // Root\2025\Program\Zallavo.Revit.dll this yields Root, the rootOrdner
                        // passed in.
                        revitVersion.ToolsOrdner = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(xmlNodeAssembly.InnerText.Trim())));
                    }
                }

                Logging.Schreiben("ToolsOrdner: " + revitVersion.ToolsOrdner);

                versions.Add(revitVersion);
            }

            return versions;
        }

        internal static string OrdnerErstellen(int jahr)
        {
            if(!Directory.Exists(Konfig.TempPfad))
            {
                Directory.CreateDirectory(Konfig.TempPfad);
            }

            string ordner = Path.Combine(Konfig.TempPfad, jahr.ToString());

            // Any previous contents for the year are deleted recursively, so the caller always
            // gets an empty folder.
            if(Directory.Exists(ordner) )
            {
                Directory.Delete(ordner, true);
            }

            Directory.CreateDirectory(ordner);

            return ordner;
        }
    }
}
