/*
 * Main installer page: it lets the user pick an installed Revit version and a target folder, then
 * downloads and unpacks that version's module packages. On load it reads the V2 configuration,
 * fills the path box and version list, and starts a notification mail. Choosing a version
 * downloads that version's XML into a temporary folder, keeps the parsed document in xmlDoc, fills
 * the module grid and enables the install button only if the file arrived. Installing walks the
 * Paket and Ordner nodes of that same xmlDoc, so a successful selection must come first. Each zip
 * is downloaded into a working folder under jahrOrdner and extracted into the target folder, after
 * which the add-in manifest is written.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Linq.Expressions;
using ZallaVo.Installer.V2;
using KonfigV2 = ZallaVo.Installer.V2.Konfig;
using RevitVersionV2 = ZallaVo.Installer.V2.RevitVersion;

namespace ZallaVo.Installer
{
    public partial class PageHauptseite : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set only by a successful version selection; Installieren does nothing while it is null.
        /// </summary>
        XmlDocument? xmlDoc = null;
        /// <summary>
        /// Holds the Datum attribute when it parses; a failed TryParse resets it to
        /// DateTime.MinValue.
        /// </summary>
        DateTime datum = DateTime.MinValue;
        /// <summary>
        /// Local working folder for the selected version, returned by
        /// RevitVersionV2.OrdnerErstellen; downloaded zips go below it.
        /// </summary>
        string jahrOrdner = string.Empty;
        /// <summary>
        /// Target folder for the selected version, built from the chosen path and the version
        /// number.
        /// </summary>
        string jahrInstallation = string.Empty;

        public PageHauptseite()
        {
            InitializeComponent();
            Loaded += PageHauptseite_Loaded;
        }

        private void PageHauptseite_Loaded(object sender, RoutedEventArgs e)
        {
            // Called without await, so loading goes on while the IP lookup runs; the method
            // catches and logs its own errors.
            EmailSendenAsync();

            Logging.Schreiben("V2.Konfig.Lesen()");
            KonfigV2.Lesen();

            Logging.Schreiben("Pfad setzten");
            textBoxInstallationsPfad.Text = KonfigV2.InstallationsPfad;

            comboBoxRevitVersion.ItemsSource = KonfigV2.RevitVersionInstalliert;
            // Removing the handler before adding it keeps one subscription when Loaded fires
            // again, for example after navigating back to the page.
            comboBoxRevitVersion.SelectionChanged -= ComboBoxRevitVersion_SelectionChanged;
            comboBoxRevitVersion.SelectionChanged += ComboBoxRevitVersion_SelectionChanged;

            // Assigned after the handler is attached, so the preselected version immediately
            // triggers the XML download.
            comboBoxRevitVersion.SelectedItem = KonfigV2.RevitVersionAuswahl;

            buttenInstallieren.Click -= ButtenInstallieren_Click;
            buttenInstallieren.Click += ButtenInstallieren_Click;

            buttonInstallationsPfad.Click -= ButtonInstallationsPfad_Click;
            buttonInstallationsPfad.Click += ButtonInstallationsPfad_Click;

            Logging.Schreiben("Ende");
        }

        private void ButtonInstallationsPfad_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = textBoxInstallationsPfad.Text;

            // The text box changes only when the dialog is confirmed.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxInstallationsPfad.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private async void ButtenInstallieren_Click(object sender, RoutedEventArgs e)
        {
            // The handler is async void, so errors are caught here and shown in a message box
            // rather than escaping to the dispatcher.
            try
            {
                await Installieren();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler bei der Installation:\n" + ex.Message, "Installation fehlgeschlagen",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task Installieren()
        {
            if (xmlDoc == null) return;

            if (string.IsNullOrEmpty(textBoxInstallationsPfad.Text))
            {
                MessageBox.Show("Der Installationspfad ist leer!");
                return;
            }
            // Rejects text with characters that Path reports as invalid before any folder is
            // created.
            if (textBoxInstallationsPfad.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                MessageBox.Show("Kein gültiger Installationspfad angegeben!");
                return;
            }

            // For example, a path of C:\Tools with version 2025 gives C:\Tools\2025.
            jahrInstallation = Path.Combine(textBoxInstallationsPfad.Text, KonfigV2.RevitVersionAuswahl.Version.ToString());
            if (Directory.Exists(jahrInstallation) == false)
            {
                Directory.CreateDirectory(jahrInstallation);
            }

            XmlNode? rootNode = xmlDoc.SelectSingleNode("Konfig");
            if (rootNode == null) return;

            if (rootNode.Attributes["Datum"] != null)
            {
                if (rootNode.Attributes["Datum"].Value != null)
                {
                    DateTime.TryParse(rootNode.Attributes["Datum"].Value, out datum);
                }
            }

            XmlNodeList? paketNodeList = rootNode.SelectNodes("Paket");
            if (paketNodeList == null || paketNodeList.Count == 0)
            {
                return;
            }

            foreach (XmlNode paketNode in paketNodeList)
            {
                XmlNodeList? ordnerNodeListe = paketNode.SelectNodes("Ordner");
                if (ordnerNodeListe == null || ordnerNodeListe.Count == 0)
                {
                    continue;
                }

                string paketName = paketNode.Attributes["Name"]?.Value;
                Logging.Schreiben("Paket: " + paketName);

                // Default layout: package Basis maps to JahrUrl + "Basis/" and to Basis folders
                // under the working and target roots.
                string paketUrl = KonfigV2.RevitVersionAuswahl.JahrUrl + paketName + "/";
                string paketPfad = Path.Combine(jahrOrdner, paketName);
                string paketInstallation = Path.Combine(jahrInstallation, paketName);


                string rootPfad = paketNode.Attributes["RootPfad"]?.Value;
                // A RootPfad of Lib moves Basis to JahrUrl + "Lib/Basis/" and to Lib\Basis under
                // both local roots.
                if (!string.IsNullOrEmpty(rootPfad))
                {
                    paketUrl = KonfigV2.RevitVersionAuswahl.JahrUrl + rootPfad + "/" + paketName + "/";
                    paketPfad = Path.Combine(jahrOrdner, rootPfad, paketName);
                    paketInstallation = Path.Combine(jahrInstallation, rootPfad, paketName);
                }

                // Names containing ".." or absolute paths that resolve outside the roots are
                // logged and the package is skipped.
                if (!LiegtInnerhalb(jahrOrdner, paketPfad) || !LiegtInnerhalb(jahrInstallation, paketInstallation))
                {
                    Logging.Schreiben("Ungültiger Paketpfad: " + paketName);
                    continue;
                }

                // Only the working folder is emptied, so no earlier zip stays behind; the target
                // folder keeps its contents.
                if (Directory.Exists(paketPfad))
                {
                    Directory.Delete(paketPfad, true);
                }
                Directory.CreateDirectory(paketPfad);

                if (!Directory.Exists(paketInstallation))
                {
                    Directory.CreateDirectory(paketInstallation);
                }

                Logging.Schreiben("Paketurl: " + paketUrl);

                foreach (XmlNode ordnerNode in ordnerNodeListe)
                {
                    string ordnerName = ordnerNode.Attributes["Name"]?.Value;
                    // A missing or non-boolean Bereinigen value leaves bereinigen false.
                    bool.TryParse(ordnerNode.Attributes["Bereinigen"]?.Value, out bool bereinigen);

                    string zipUrl = paketUrl + ordnerName + ".zip";
                    string zipPfad = Path.Combine(paketPfad, ordnerName + ".zip");
                    string installationsPfad = paketInstallation;

                    // With no Name, the zip is named after the package and is extracted directly
                    // into the package's target folder.
                    if (string.IsNullOrEmpty(ordnerName))
                    {
                        // root zip datei
                        zipUrl = paketUrl + paketName + ".zip";
                        zipPfad = Path.Combine(paketPfad, paketName + ".zip");
                    }
                    else
                    {
                        // Every path built from the folder name must stay inside its package
                        // folder, or this folder is logged and skipped.
                        if (!LiegtInnerhalb(paketPfad, Path.Combine(paketPfad, ordnerName)) ||
                            !LiegtInnerhalb(paketPfad, zipPfad) ||
                            !LiegtInnerhalb(paketInstallation, Path.Combine(paketInstallation, ordnerName)))
                        {
                            Logging.Schreiben("Ungültiger Ordnername: " + ordnerName);
                            continue;
                        }

                        if (System.IO.Directory.Exists(Path.Combine(paketPfad, ordnerName)))
                        {
                            System.IO.Directory.Delete(Path.Combine(paketPfad, ordnerName), true);
                        }
                        System.IO.Directory.CreateDirectory(Path.Combine(paketPfad, ordnerName));

                        installationsPfad = Path.Combine(paketInstallation, ordnerName);
                    }

                    await KonfigV2.DownloadToTempAsync(zipUrl, zipPfad);

                    // Clearing deletes only the files directly in the target folder; subfolders
                    // and their files stay.
                    if (bereinigen)
                    {
                        if (Directory.Exists(installationsPfad))
                        {
                            string[] dateien = Directory.GetFiles(installationsPfad);
                            foreach (string dateiPfad in dateien)
                            {
                                File.Delete(dateiPfad);
                            }
                        }
                    }
                    KonfigV2.EntpackeZipDateiMitUeberschreiben(zipPfad, installationsPfad);
                }
            }

            // Runs once, after every package has been processed, with the version number and the
            // chosen base path.
            AddIn.AddinSchreiben(KonfigV2.RevitVersionAuswahl.Version.ToString(), textBoxInstallationsPfad.Text);

            MessageBox.Show("Module wurden installiert!");
        }

        /// <summary>
        /// Normalizes the base to a full path ending in exactly one separator, so C:\A does not
        /// match C:\AB\x, and compares case-insensitively. An empty base means the current
        /// directory. A path equal to the base itself returns false, and C:\A\..\B resolves to
        /// C:\B, which fails against C:\A.
        /// </summary>
        private static bool LiegtInnerhalb(string basisOrdner, string pfad)
        {
            string basis = Path.GetFullPath(string.IsNullOrEmpty(basisOrdner) ? "." : basisOrdner)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string voll = Path.GetFullPath(pfad);
            return voll.StartsWith(basis, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends a plain-text mail over SMTP on port 587 with SSL, holding machine name, user name,
        /// domain and the external IP from api.ipify.org. Any failure, including the IP lookup, is
        /// only logged.
        /// </summary>
        private async Task EmailSendenAsync()
        {
            try
            {
                using MailMessage mail = new MailMessage();
                mail.From = new MailAddress("license@hersteller.example");
                mail.To.Add("license@hersteller.example");

                mail.Subject = "Installer getartet";
                string body = "Installer gestartet: " + Environment.NewLine + Environment.NewLine;
                body += "ComputerId: " + Environment.MachineName + Environment.NewLine;
                body += "Username: " + Environment.UserName + Environment.NewLine;
                body += "Domain: " + Environment.UserDomainName + Environment.NewLine;

                using (HttpClient client = new HttpClient())
                {
                    string externIp = await client.GetStringAsync("https://api.ipify.org");
                    body += "Externe IP-Adresse: " + externIp + Environment.NewLine;
                }

                mail.Body = body;
                mail.IsBodyHtml = false;

                using SmtpClient smtpServer = new SmtpClient("smtp.hersteller.example");
                smtpServer.Port = 587;
                smtpServer.Credentials = new NetworkCredential("<SMTP_USER>", "<SMTP_PASSWORD>");
                smtpServer.EnableSsl = true;

                smtpServer.Send(mail);
                Logging.Schreiben("E-Mail wurde erfolgreich gesendet.");
            }
            catch (Exception ex)
            {
                Logging.Schreiben("Fehler beim Senden der E-Mail: " + ex.Message);
            }
        }

        private async void ComboBoxRevitVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxRevitVersion.SelectedItem == null) return;

            // The as cast gives null if the item is not a RevitVersionV2.
            KonfigV2.RevitVersionAuswahl = comboBoxRevitVersion.SelectedItem as RevitVersionV2;

            // When the version already has a tools folder, that folder replaces the path in the
            // text box.
            if (KonfigV2.RevitVersionAuswahl.ToolsVorhanden)
            {
                textBoxInstallationsPfad.Text = KonfigV2.RevitVersionAuswahl.ToolsOrdner;
                Logging.Schreiben("installation: " + KonfigV2.RevitVersionAuswahl.ToolsOrdner);
            }

            // For version 2025 this is TempPfad\2025\2025.xml.
            string xmlDatei = Path.Combine(KonfigV2.TempPfad,
                                           KonfigV2.RevitVersionAuswahl.Version.ToString(),
                                           KonfigV2.RevitVersionAuswahl.Version.ToString() + ".xml");
            try
            {
                jahrOrdner = RevitVersionV2.OrdnerErstellen(KonfigV2.RevitVersionAuswahl.Version);
                await KonfigV2.DownloadToTempAsync(KonfigV2.RevitVersionAuswahl.XmlUrl, xmlDatei);
                // If no file arrived, xmlDoc is cleared and installing is disabled, so
                // Installieren cannot use an older document.
                if (File.Exists(xmlDatei) == false)
                {
                    MessageBox.Show("Fehler: Datei nicht gefunden", "Download fehlgeschlagen", MessageBoxButton.OK, MessageBoxImage.Error);
                    xmlDoc = null;
                    buttenInstallieren.IsEnabled = false;
                    return;
                }
                buttenInstallieren.IsEnabled = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Herunterladen:\n" + ex.Message, "Download fehlgeschlagen",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                xmlDoc = null;
                buttenInstallieren.IsEnabled = false;
                return;
            }

            // The file is parsed only after the download succeeded; a missing Konfig root or no
            // Paket nodes leaves the grid as it was.
            xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(xmlDatei);

            XmlNode? rootNode = xmlDoc.SelectSingleNode("Konfig");
            if (rootNode == null)
            {
                return;
            }

            if (rootNode.Attributes["Datum"] != null)
            {
                if (rootNode.Attributes["Datum"].Value != null)
                {
                    DateTime.TryParse(rootNode.Attributes["Datum"].Value, out datum);
                }
            }

            XmlNodeList? paketNodeList = rootNode.SelectNodes("Paket");
            if (paketNodeList == null || paketNodeList.Count == 0)
            {
                return;
            }

            // The shared list is reused and cleared, not replaced, and packages that ModulAuswahl
            // returns as null are left out.
            if (KonfigV2.ModulListe == null)
            {
                KonfigV2.ModulListe = new List<ModulAuswahl>();
            }
            if (KonfigV2.ModulListe.Count > 0)
            {
                KonfigV2.ModulListe.Clear();
            }
            foreach (XmlNode paketNode in paketNodeList)
            {
                ModulAuswahl? package = ModulAuswahl.XmlNodeLesen(paketNode);
                if (package != null)
                {
                    KonfigV2.ModulListe.Add(package);
                }
            }


            // The grid is cleared first because the same List instance is assigned again and List
            // raises no change notifications.
            this.dataGridModule.ItemsSource = null;
            this.dataGridModule.ItemsSource = KonfigV2.ModulListe;
        }
    }
}
