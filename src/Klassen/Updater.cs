/*
 * Installs the tools for one Revit version by downloading every file listed in each module's XML
 * manifest from the update server into a version folder under the installation root, and registers
 * modules in Modules.xml. Installation drives the run: for each entry in Konfig.ModulListe,
 * OrdnerKopieren reads the manifest and downloads the listed files, and InstallerUpdate then
 * fetches the updater and a fresh installer copy. The static Fehler count is shared state: each
 * method takes a snapshot of it and treats any change as a failure. When the new installer's write
 * time differs from the existing one, the updater is started and the application shuts down.
 */
using ZallaVo.Installer.Klassen;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace ZallaVo.Installer.Klassen
{
	class Updater
	{
		/// <summary>
		/// Running error count that is never reset here, so callers compare it against an earlier
		/// snapshot instead of against zero.
		/// </summary>
		internal static int Fehler;


		internal static async Task Installation(Version2 version)
		{
			int fehlerVorher = Fehler;
			string configOrdner = Path.Combine(Konfig.InstallationsRootOrdner, version.RevitVersion, "Config");
			string modulesXml = Path.Combine(configOrdner, "Modules.xml");
			MainWindow.TextBox.AppendText($"Config Ordner: {configOrdner}" + Environment.NewLine);
			MainWindow.TextBox.AppendText($"Config Ordner: {modulesXml}" + Environment.NewLine);

			if(!Directory.Exists(configOrdner))
			{
				Directory.CreateDirectory(configOrdner);
			}

			// Modules are handled in list order, and each module's files are downloaded before its
			// Modules.xml entry is written.
			foreach(Modul modul in Konfig.ModulListe)
			{
				await OrdnerKopieren(modul, version);

				if(modul.IstModul)
				{
					Modul.ModulesXmlSchreiben(modulesXml, modul);
				}
			}


			MainWindow.TextBox.AppendText("Installation ist abgeschlossen!" + Environment.NewLine);
			MessageBox.Show(Fehler == fehlerVorher ? "Die Tools wurden erfolgreich installiert" : "Bei der Installation sind Fehler aufgetreten");

			// Runs only after the result message, because it may end the application.
			await InstallerUpdate();
		}



		internal static async Task InstallerUpdate()
		{
			int fehlerVorher = Fehler;
			string zielOrdner = Path.Combine(Konfig.InstallationsRootOrdner, "Installer");

			if (!Directory.Exists(zielOrdner))
			{
				Directory.CreateDirectory(zielOrdner);
			}
			//	Updater holen

			string updaterName = "ZallaVo.Updater.exe";
			string updaterQuellUrl = Konfig.UpdateRootUrl + "Installer/"  + updaterName;
			string updaterZielDatei = Path.Combine(zielOrdner, updaterName);

			await Datei.DateiHerunterladen(updaterQuellUrl, updaterZielDatei);

			//	Installer Update

			string installerName = "ZallaVo.Installer.exe";
			string installerQuellUrl = Konfig.UpdateRootUrl + "Installer/" + installerName;
			string installerZielDatei = Path.Combine(zielOrdner, installerName);
			string installerZielUpdateOrdner = Path.Combine(zielOrdner, "Update");
			if (!Directory.Exists(installerZielUpdateOrdner))
			{
				Directory.CreateDirectory(installerZielUpdateOrdner);
			}

			string installerZielUpdateDatei = Path.Combine(installerZielUpdateOrdner, installerName);

			await Datei.DateiHerunterladen(installerQuellUrl, installerZielUpdateDatei);
			// If any download in this method failed, the existing installer is left unchanged.
			if (Fehler != fehlerVorher) return;

			
			// On a first install the downloaded copy simply becomes the installer, and no restart
			// follows.
			if (!File.Exists(installerZielDatei))
			{
				File.Move(installerZielUpdateDatei, installerZielDatei);
				return;
			}
			FileInfo altDatei = new FileInfo(installerZielDatei);
			FileInfo neuDatei = new FileInfo(installerZielUpdateDatei);

			// Equal write times count as already current, so the updater is not started.
			if(neuDatei.LastWriteTime == altDatei.LastWriteTime)
			{
				MessageBox.Show("OK " + neuDatei.LastWriteTime + " - " + altDatei.LastWriteTime);
				return;
			}

			MessageBox.Show("Installer wird aktualisiert");
			ProcessStartInfo startInfo = new ProcessStartInfo
			{
				FileName = updaterZielDatei,
				UseShellExecute = false
	
			};

			// The updater is started without shell execution, and then this application shuts
			// down.
			Process.Start(startInfo);
			Application.Current.Shutdown();
		}
		internal static async Task OrdnerKopieren(Modul modul, Version2 version)
		{
			MainWindow.TextBox.AppendText("Ordner wird kopiert: " + modul.OrdnerName + Environment.NewLine);

			// For example, RevitVersion "2023" and ProgramVersion "1.2" give UpdateRootUrl +
			// "2023/1.2/". Module manifests sit in its "Modul/" subfolder, and other manifests sit
			// directly in it.
			string quellPfadUrl = Konfig.UpdateRootUrl + version.RevitVersion + "/" + version.ProgramVersion + "/";
			string xmlDatei = "";

			if (modul.IstModul)
			{
				xmlDatei = quellPfadUrl + "Modul/" + modul.InstallerXml;
			}
			else
			{
				xmlDatei = quellPfadUrl + modul.InstallerXml;
			}

			MainWindow.TextBox.AppendText("Xml wird wird gelesen" + xmlDatei + Environment.NewLine);
			List<Datei> dateiListe = await Datei.XmlDateiLesen(xmlDatei);

			// Nothing is downloaded, but Installation still writes the Modules.xml entry for a
			// module.
			if (dateiListe == null)
			{
				MainWindow.TextBox.AppendText("Keine Dateien gefunden! " + Environment.NewLine);
				return;
			}

			foreach (Datei datei in dateiListe)
			{
				// Manifest folders use forward slashes, so they are converted to backslashes for
				// the local path under the version folder.
				string zielDateiOrdner = Path.Combine(Konfig.InstallationsRootOrdner, version.RevitVersion, datei.Ordner.Replace("/", "\\"));
				if(!Directory.Exists(zielDateiOrdner))
				{
					Directory.CreateDirectory(zielDateiOrdner);
				}

				string zielDatei = Path.Combine(zielDateiOrdner, datei.Name);

				string quellDateiUrl = quellPfadUrl+ datei.Ordner + "/" + datei.Name;

				MainWindow.TextBox.AppendText("Als Text: " + datei.AlsTxt.ToString() + Environment.NewLine);
				// On the server these files carry an extra ".txt" suffix, but they are saved under
				// their plain name.
				if(datei.AlsTxt)
				{
					quellDateiUrl += ".txt";
				}

				await Datei.DateiHerunterladen(quellDateiUrl, zielDatei);
			}
			MainWindow.TextBox.AppendText("Xml wird wird gelesen" + Environment.NewLine);
		}


		/// <summary>
		/// Recursively copies every file from quellPfad into zielPfad, keeps the relative
		/// subfolders and overwrites existing files. It does nothing when the source is missing.
		/// </summary>
		internal static void DateienKopieren(string quellPfad, string zielPfad)
		{
			 
			if (Directory.Exists(quellPfad))
			{
				string[] dateien = Directory.GetFiles(quellPfad, "*.*", SearchOption.AllDirectories);
				
				if (!Directory.Exists(zielPfad))
				{
					Directory.CreateDirectory(zielPfad);
				}

				foreach (string datei in dateien)
				{
					// For example, quellPfad "C:\A" and the file "C:\A\b\c.dll" give "b\c.dll",
					// which is then placed under zielPfad.
					string zielDatei = Path.Combine(zielPfad, datei.Substring(quellPfad.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(zielDatei));
					File.Copy(datei, zielDatei, true);
				}
			}
		}
	}
}
