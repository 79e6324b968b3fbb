/*
 * Static settings and helpers for the installer: the update server root, a temp folder under the
 * system temp path and the Revit folder in roaming AppData. Lesen sets the install path to the
 * user's documents folder, loads the installed Revit versions and selects the last one.
 * DownloadToTempAsync fetches a file over the shared HttpClient, and
 * EntpackeZipDateiMitUeberschreiben unpacks an archive into a folder, replacing existing files.
 * Logging writes its files inside TempPfad, and both Lesen and DownloadToTempAsync log through it.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZallaVo.Installer.V2
{
    internal class Konfig
    {
        /// <summary>
        /// One client serves all downloads and is reused across calls rather than created per
        /// request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        internal static string UpdateRootUrl = "https://updates.example/Tools/Revit/";
        internal static string TempPfad = Path.Combine(Path.GetTempPath(), "ZallaVo_Installer");
        internal static string AppdataPfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit");


        public static string InstallationsPfad { get; set; }

        public static List<RevitVersion> RevitVersionInstalliert { get; set; }
        public static RevitVersion RevitVersionAuswahl { get; set; }

        public static List<ModulAuswahl> ModulListe { get; set; }

        internal static void Lesen()
        {
            Logging.Schreiben("Konfig lesen");

            InstallationsPfad = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            RevitVersionInstalliert = RevitVersion.VersionsListeLesen();
            // LastOrDefault gives null when no version is found. The list returned by
            // VersionsListeLesen must not itself be null, or this call throws.
            RevitVersionAuswahl = RevitVersionInstalliert.LastOrDefault();

            Logging.Schreiben("Konfig gelsen");
        }

        internal static void EntpackeZipDateiMitUeberschreiben(string zipPfad, string zielOrdner)
        {
            // A null or empty target means the current working directory.
            string basisOrdner = string.IsNullOrEmpty(zielOrdner)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(zielOrdner);
            // The trailing separator makes the prefix test exact: with the base C:\Ziel\, a path
            // in C:\ZielAlt\ no longer counts as inside it.
            if (!basisOrdner.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basisOrdner += Path.DirectorySeparatorChar;

            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipPfad))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                {
                    // Resolving .. segments here is what lets the check catch escapes. The entry
                    // ..\a.dll under C:\Ziel\ resolves to C:\a.dll, so extraction stops with an
                    // IOException. Entries extracted before that point stay on disk.
                    string destinationPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basisOrdner, entry.FullName));

                    // Eintrag muss innerhalb des Zielordners liegen
                    if (!destinationPath.StartsWith(basisOrdner, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Ungültiger Pfad im Archiv: " + entry.FullName);

                    // Stelle sicher, dass das Zielverzeichnis existiert
                    string destinationDir = System.IO.Path.GetDirectoryName(destinationPath);
                    if (!System.IO.Directory.Exists(destinationDir))
                        System.IO.Directory.CreateDirectory(destinationDir);

                    // Datei überschreiben, falls vorhanden
                    if (System.IO.File.Exists(destinationPath))
                        System.IO.File.Delete(destinationPath);

                    // Skip directory entries
                    if (!string.IsNullOrEmpty(entry.Name))
                        entry.ExtractToFile(destinationPath);
                }
            }
        }

        /// <summary>
        /// Empties the per-year temp folder by deleting it with its contents and recreating it. For
        /// jahr 2024 the folder is %TEMP%\ZallaVo_Installer\2024.
        /// </summary>
        internal static async void FileDownload(int jahr, string xmlDatei)
        {
            string tempOrdner = Path.Combine(TempPfad, jahr.ToString());
            
            if(Directory.Exists(tempOrdner))
            {
                Directory.Delete(tempOrdner, true);
            }
            
            Directory.CreateDirectory(tempOrdner);
        }

        /// <summary>
        /// The HEAD request fails fast with FileNotFoundException before any local file is created.
        /// The GET then reads with ResponseHeadersRead, so the body is streamed to disk rather than
        /// buffered in memory. A non-success status there throws HttpRequestException. File.Create
        /// replaces any existing file of that name.
        /// </summary>
        public static async Task DownloadToTempAsync(string fileUrl, string dateiName)
        {
            Logging.Schreiben("QuellUrl: " + fileUrl);
            Logging.Schreiben("ZielPfad: " + dateiName);

            // HEAD-Request zur Existenzprüfung
            using (var headRequest = new HttpRequestMessage(HttpMethod.Head, fileUrl))
            {
                var headResponse = await _httpClient.SendAsync(headRequest);
                if (!headResponse.IsSuccessStatusCode)
                    throw new FileNotFoundException("Datei nicht gefunden!: " + fileUrl);
            }

            // Datei herunterladen
            using (var response = await _httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                using (var sourceStream = await response.Content.ReadAsStreamAsync())
                using (var targetStream = File.Create(dateiName))
                {
                    await sourceStream.CopyToAsync(targetStream);
                }
            }

            // This check only writes a log line and does not throw.
            if(!File.Exists(dateiName))
            {
                Logging.Schreiben("Datei nicht heruntergeladen");
            }
        }

    }
}
