/*
 * Main installer window. When it becomes visible, it ticks each Revit year whose add-in folder
 * exists under the user's roaming AppData, fills one version list per year from the loaded
 * configuration and wires up the buttons. Ticking a year enables its version list and sets the
 * add-in option from AddIn.RevitAddinPruefen. The install button saves the chosen root folder in
 * Konfig. Then, for each ticked year with a selected Version2, it runs Installation, which copies
 * files through Updater, writes the add-in through AddIn and logs progress into the output text
 * box.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Linq;


namespace ZallaVo.Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Holds the output box of the most recently constructed window, so code outside this class
        /// can write to it.
        /// </summary>
        internal static System.Windows.Controls.TextBox TextBox;


        public MainWindow()
        {
            InitializeComponent();
            TextBox = this.tbxAusgabe;
            this.IsVisibleChanged += MainWindow_IsVisibleChanged;
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Button handlers are attached each time the window becomes visible and removed when
            // it is hidden, so a show/hide cycle does not stack handlers on the buttons.
            if ((bool)e.NewValue)
            {
                RevitVersion();
                ComboBoxLesen();

                // BtnInstall_Click later writes the path shown here back into
                // Konfig.InstallationsRootOrdner, including any edits the user made.
                tbxInstallPfad.Text = Konfig.InstallationsRootOrdner;
                btnInstallPfad.Click += BtnInstallPfad_Click;
                btnInstall.Click += BtnInstall_Click;
                btnLogCopy.Click += BtnLogCopy_Click;
            }
            else
            {
                btnInstallPfad.Click -= BtnInstallPfad_Click;
                btnInstall.Click -= BtnInstall_Click;
                btnLogCopy.Click -= BtnLogCopy_Click;
            }
        }


        private void RevitVersion()
        {
            RevitVersionInstalliert(chkRevit2022, "2022");
            RevitVersionInstalliert(chkRevit2023, "2023");
            RevitVersionInstalliert(chkRevit2024, "2024");
            RevitVersionInstalliert(chkRevit2025, "2025");
        }

        /// <summary>
        /// Checks %AppData%\Autodesk\Revit\Addins\&lt;version&gt;; for "2024" that is
        /// ...\Roaming\Autodesk\Revit\Addins\2024. A missing folder leaves the year unchecked and
        /// disabled, so the user cannot pick a Revit year that has no add-in folder.
        /// </summary>
        private void RevitVersionInstalliert(System.Windows.Controls.CheckBox checkBox, string version)
        {
            string ordner = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Autodesk\Revit\Addins\"+version);

            // Removing before adding keeps one subscription per event even though this runs on
            // every show. The handlers are attached before IsChecked is set, so a state change
            // made here already runs CheckBox_Checked_Unchecked and updates the version lists and
            // the add-in option.
            checkBox.Checked -= CheckBox_Checked_Unchecked;
            checkBox.Unchecked -= CheckBox_Checked_Unchecked;
            checkBox.Checked += CheckBox_Checked_Unchecked;
            checkBox.Unchecked += CheckBox_Checked_Unchecked;

            checkBox.IsChecked = System.IO.Directory.Exists(ordner);
            checkBox.IsEnabled = System.IO.Directory.Exists(ordner);
        }

        /// <summary>
        /// Recomputes all dependent controls from the four checkboxes, whichever one fired.
        /// </summary>
        private void CheckBox_Checked_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The add-in option is ticked as soon as any ticked year fails
            // AddIn.RevitAddinPruefen. For example, 2023 ticked with RevitAddinPruefen("2023")
            // false gives true even if 2022 passes. Because && binds tighter than ||, each year's
            // pair is evaluated as one unit.
            if((chkRevit2022.IsChecked == true && !AddIn.RevitAddinPruefen("2022")) ||
                chkRevit2023.IsChecked == true && !AddIn.RevitAddinPruefen("2023") ||
                chkRevit2024.IsChecked == true && !AddIn.RevitAddinPruefen("2024") ||
                chkRevit2025.IsChecked == true && !AddIn.RevitAddinPruefen("2025")) 
            {
                chxAddinInstallieren.IsChecked = true;
            }
            else
            {
                chxAddinInstallieren.IsChecked = false;
            }

            // Each version list can be used only while its year is ticked.
            if(chkRevit2022.IsChecked == true)
            {
                cbxRevitVersion2022.IsEnabled = true;
            }
            else
            {
                cbxRevitVersion2022.IsEnabled = false;
            }
            if (chkRevit2023.IsChecked == true)
            {
                cbxRevitVersion2023.IsEnabled = true;
            }
            else
            {
                cbxRevitVersion2023.IsEnabled = false;
            }
            if (chkRevit2024.IsChecked == true)
            {
                cbxRevitVersion2024.IsEnabled = true;
            }
            else
            {
                cbxRevitVersion2024.IsEnabled = false;
            }
            if (chkRevit2025.IsChecked == true)
            {
                cbxRevitVersion2025.IsEnabled = true;
            }
            else
            {
                cbxRevitVersion2025.IsEnabled = false;
            }
        }


        /// <summary>
        /// Copies the whole output box to the clipboard and confirms with a message box.
        /// </summary>
        private async void BtnLogCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(tbxAusgabe.Text);
            System.Windows.MessageBox.Show("Log wurde in die Zwischenablage kopiert");
        }


        /// <summary>
        /// Loads the configuration, then binds each year's list to the entries of
        /// Konfig.VersionsListe with that RevitVersion and preselects the first. If the list is
        /// null, all four boxes stay unbound.
        /// </summary>
        private async void ComboBoxLesen()
        {
            await Konfig.KonfigXmlLesen();
            if (Konfig.VersionsListe == null) return;

            // Where returns a deferred query, which the combo box enumerates when it builds its
            // items.
            this.cbxRevitVersion2022.ItemsSource = Konfig.VersionsListe.Where(x=> x.RevitVersion == "2022");
            this.cbxRevitVersion2022.SelectedIndex = 0;

            this.cbxRevitVersion2023.ItemsSource = Konfig.VersionsListe.Where(x => x.RevitVersion == "2023");
            this.cbxRevitVersion2023.SelectedIndex = 0;

            this.cbxRevitVersion2024.ItemsSource = Konfig.VersionsListe.Where(x => x.RevitVersion == "2024");
            this.cbxRevitVersion2024.SelectedIndex = 0;

            this.cbxRevitVersion2025.ItemsSource = Konfig.VersionsListe.Where(x => x.RevitVersion == "2025");
            this.cbxRevitVersion2025.SelectedIndex = 0;
        }


        /// <summary>
        /// Saves the text box path into Konfig first, because Installation passes
        /// Konfig.InstallationsRootOrdner to AddIn.AddinSchreiben. Years are handled from 2022 to
        /// 2025. A year is skipped when it is unticked or when its list has no selection, for
        /// example when the configuration had no entry for it.
        /// </summary>
        private async void BtnInstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Konfig.InstallationsRootOrdner = tbxInstallPfad.Text;

            if (chkRevit2022.IsChecked == true && cbxRevitVersion2022.SelectedItem != null)
            {
                Version2 version = this.cbxRevitVersion2022.SelectedValue as Version2;
                Installation(version);
            }
            if (chkRevit2023.IsChecked == true && cbxRevitVersion2023.SelectedItem != null)
            {
                Version2 version = this.cbxRevitVersion2023.SelectedValue as Version2;
                Installation(version);
            }
            if (chkRevit2024.IsChecked == true && cbxRevitVersion2024.SelectedItem != null)
            {
                Version2 version = this.cbxRevitVersion2024.SelectedValue as Version2;
                Installation(version);
            }
            if (chkRevit2025.IsChecked == true && cbxRevitVersion2025.SelectedItem != null)
            {
                Version2 version = this.cbxRevitVersion2025.SelectedValue as Version2;
                Installation(version);
            }
        }


        /// <summary>
        /// Runs two independent steps chosen by checkboxes. The first copies files through
        /// Updater.Installation and awaits it before writing the end message. The second writes the
        /// add-in for version.RevitVersion under the root folder. Either or both may run, and each
        /// writes a start line and an end line into the output box.
        /// </summary>
        private async void Installation(Version2 version)
        {
            if (chxDateienInstallieren.IsChecked == true)
            {
                tbxAusgabe.AppendText("Installation der Dateien beginnt" + Environment.NewLine);
                await Updater.Installation(version);
                tbxAusgabe.AppendText("Installation beendet" + Environment.NewLine);
            }
            if (chxAddinInstallieren.IsChecked == true)
            {
                tbxAusgabe.AppendText("Aktivierung des Plugins auf diesem Computer beginnt" + Environment.NewLine);

                Klassen.AddIn.AddinSchreiben(version.RevitVersion, Konfig.InstallationsRootOrdner);

                tbxAusgabe.AppendText("Plugin aktiviert" + Environment.NewLine);
            }
        }


        /// <summary>
        /// Opens a Windows Forms folder picker rooted at My Computer. Only an OK result replaces
        /// the path, so cancelling keeps the current text.
        /// </summary>
        private void BtnInstallPfad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Bitte wählen Sie einen Ordner aus";
            folderDialog.ShowNewFolderButton = true;
            folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbxInstallPfad.Text = folderDialog.SelectedPath;
            }

        }
    }
}
