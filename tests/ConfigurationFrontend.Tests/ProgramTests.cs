using System;
using System.IO;
using Microsoft.Win32;
using Siemens.Automation.Setup.Sia.Engine;
using Xunit;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend.Tests
{
    public class ProgramTests : SetupFixture
    {
        [Fact]
        public void EulaReachedForwardStartsFrontendWithParameterLine()
        {
            Dvd();
            Installer.SetupLanguageId = 1031;
            Installer.CommandLine.Add("/silent");

            Assert.Equal(InstallerError.Success, Run("ProductSelection (Next)", "DisplayEula").Error);

            Assert.Equal(new[] { "InstPath|" + InstallPath + " IsModifySetup|False IsDeinstall|False LangID|1031 Edition|TIA InstLL|False InstPH|False CalledSilent|True TIAEdition|RTUA IsVersionMajorUpdate|false" }, Calls());
            Assert.Contains("Calling: " + BundleFolder + "/Prerequisites\\AddOn/ConfigurationFrontend.exe", ReadLog());
        }

        /// <summary>
        /// Lays out an installed WinCC Unified (EditionMain's Path in the registry) holding the given files.
        /// </summary>
        String InstalledUnified(params String[] files)
        {
            String unified = NewFolder();
            Registry.SetValue(EditionMain, "Path", unified);
            foreach (String file in files)
                File.WriteAllText(Path.Combine(unified, file), "");
            return unified;
        }

        [Fact]
        public void BillboardsAfterV17Upd2StopsServicesAndDeletesListedFiles()
        {
            Dvd();
            Title("SIMATIC WinCC Unified PC Runtime V17.0 Upd2");
            String unified = InstalledUnified("bin\\Siemens.Runtime.HmiUnified.dll", "WebConfigurator\\de-DE\\ConfigurationFrontend.resources.dll", "bin\\NotListed.dll");
            Registry.SetValue(Services + "WCCILScsService", "Status", "Running");

            Run("ProductSelection (Next)", "DisplayEula", "Billboards");

            Assert.False(File.Exists(Path.Combine(unified, "bin\\Siemens.Runtime.HmiUnified.dll")));
            Assert.False(File.Exists(Path.Combine(unified, "WebConfigurator\\de-DE\\ConfigurationFrontend.resources.dll")));
            Assert.True(File.Exists(Path.Combine(unified, "bin\\NotListed.dll")));
            Assert.False(ServiceManagement.CheckServiceRunning("WCCILScsService"));
        }

        [Fact]
        public void CleanupKeepsFilesWhenAuditLicenseIsNoV17Version()
        {
            Dvd();
            Title("SIMATIC WinCC Unified PC Runtime V17.0 Upd2");
            String unified = InstalledUnified("bin\\Siemens.Runtime.HmiUnified.dll");
            // A file version 1.0.0.0 where V17 has 300.x
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(unified, "bin\\GfxWinCCUnifiedAuditLicense.dll"));

            Run("ProductSelection (Next)", "DisplayEula", "Billboards");

            Assert.True(File.Exists(Path.Combine(unified, "bin\\Siemens.Runtime.HmiUnified.dll")));
            Assert.True(File.Exists(Path.Combine(unified, "bin\\GfxWinCCUnifiedAuditLicense.dll")));
        }
    }
}
