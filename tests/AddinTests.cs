/*
 * Checks that Konfig.AddinDateiInstallieren writes its add-in manifest into an existing year
 * folder and that the manifest's Assembly element names Konfig.ProgrammDLL. Each test points
 * XDG_CONFIG_HOME at a fresh temp folder, which .NET on Unix uses for ApplicationData, and Dispose
 * restores the earlier value.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace ZallaVo.Installer.Tests
{
    public class AddinTests : IDisposable
    {
        private readonly string _vorherXdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public AddinTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Hilfe.TempOrdner());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _vorherXdg);
        }

        [Fact]
        public void AddinDateiInstallieren_SchreibtAddinDateiInDenVorhandenenJahrOrdner()
        {
            string jahrOrdner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Autodesk\Revit\Addins", Konfig.RevitVersion);
            // The folder is created beforehand because the test covers installing into a year
            // folder that already exists.
            Directory.CreateDirectory(jahrOrdner);

            Konfig.AddinDateiInstallieren();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(File.ReadAllText(Konfig.AddinDatei));
            Assert.Equal(jahrOrdner, Path.GetDirectoryName(Konfig.AddinDatei));
            Assert.Equal(Konfig.ProgrammDLL, xmlDoc.SelectSingleNode("RevitAddIns/AddIn/Assembly").InnerText);
        }
    }
}
