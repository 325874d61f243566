/*
 * Drives the add-on through the fixture's Run with dialog step strings. It then checks the
 * argument lines that the stub frontend records, the log, the registry and files. Reaching
 * "DisplayEula" forward after "ProductSelection (Next)" is what starts the frontend, with one line
 * of "Key|Value" pairs. That line's values follow the version.ini folder on the DVD, the bundle
 * title, products, features, install mode and command line. "Billboards" on an Upd2 title stops a
 * service and deletes listed files, and "SetupReport" closes the log.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Siemens.Automation.Setup.Sia.Engine;
using Siemens.Automation.Setup.Sia.Engine.Environ;
using Siemens.Automation.Setup.Sia.Engine.Prop;
using Xunit;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend.Tests
{
    public class ProgramTests : SetupFixture
    {
        [Fact]
        public void EulaReachedForwardStartsFrontendWithParameterLine()
        {
            // Lays out the default WinCCUA_RT version.ini and the recording frontend script.
            Dvd();
            // LangID is taken from SetupLanguageId, and "/silent" turns into CalledSilent|True.
            Installer.SetupLanguageId = 1031;
            Installer.CommandLine.Add("/silent");

            Assert.Equal(InstallerError.Success, Run("ProductSelection (Next)", "DisplayEula").Error);

            // InstPath is InstallDir joined with the ini's PathAnchor "WinCCUnified". The
            // WinCCUA_RT folder yields Edition|TIA with TIAEdition|RTUA. IsVersionMajorUpdate is
            // false because no installed Version is in the registry.
            Assert.Equal(new[] { "InstPath|" + InstallPath + " IsModifySetup|False IsDeinstall|False LangID|1031 Edition|TIA InstLL|False InstPH|False CalledSilent|True TIAEdition|RTUA IsVersionMajorUpdate|false" }, Calls());
            // The logged path mixes separators; under Mono it resolves through the
            // "Prerequisites\AddOn" symlink that Dvd creates.
            Assert.Contains("Calling: " + BundleFolder + "/Prerequisites\\AddOn/ConfigurationFrontend.exe", ReadLog());
        }

        /// <summary>
        /// The ini folder sets the base edition, and a title, an extra product code or a switch
        /// overrides it. For example, WinCCUnified_RT_SQL gives MSSQL with InstLL|True, while
        /// "/notifier" on WinCCUA_RT gives Notifier.
        /// </summary>
        [Theory]
        [InlineData("WinCCUA_ES", null, null, null, "Edition|CT InstLL|False")]
        [InlineData("WinCCUnified_RT_SQL", null, null, null, "Edition|MSSQL InstLL|True")]
        [InlineData("WinCCUA_RT", null, "{WinCCUnified-ODKRemote}", null, "Edition|ODK InstLL|True")]
        [InlineData("WinCCUA_RT", null, null, "/notifier", "Edition|Notifier InstLL|False")]
        [InlineData("WinCCUA_RT", "SIMATIC TIA Portal V17 WinCC BCA", null, null, "TIAEdition|WINCCCA IsVersionMajorUpdate")]
        public void EditionFollowsDvdProductsAndCommandLine(String iniFolder, String title, String productCode, String commandSwitch, String expected)
        {
            Dvd(iniFolder);
            if (title != null)
                Title(title);
            if (productCode != null)
                Installer.ProductEnvironment.Products.Add(new Siemens.Automation.Setup.Sia.Engine.Prod.Product { ProductCode = productCode, Name = "ODK" });
            if (commandSwitch != null)
                Installer.CommandLine.Add(commandSwitch);

            Run("ProductSelection (Next)", "DisplayEula");

            // Single requires exactly one frontend call, and Contains matches a fragment of its
            // line.
            Assert.Contains(expected, Assert.Single(Calls()));
        }

        /// <summary>
        /// InstLL follows FeatLocalLogging except for the TIA edition, where it stays False.
        /// Selecting FeatProcessHistorianComponent switches the edition to PH with InstPH|True. In
        /// Modify mode a feature already Local gives InstLL|False despite its Install action.
        /// </summary>
        [Theory]
        // First install: as selected, but never for the TIA edition (WinCCUA_RT)
        [InlineData("WinCCUnified_RT_SQL", ProductEnvironment.InstallMode.Install, "FeatLocalLogging", SelectionAction.Install, InstallState.Absent, "Edition|MSSQL InstLL|True InstPH|False")]
        [InlineData("WinCCUnified_RT_SQL", ProductEnvironment.InstallMode.Install, "FeatLocalLogging", SelectionAction.NoAction, InstallState.Absent, "InstLL|False")]
        [InlineData("WinCCUA_RT", ProductEnvironment.InstallMode.Install, "FeatLocalLogging", SelectionAction.Install, InstallState.Absent, "Edition|TIA InstLL|False")]
        [InlineData("WinCCUA_RT", ProductEnvironment.InstallMode.Install, "FeatProcessHistorianComponent", SelectionAction.Install, InstallState.Absent, "Edition|PH InstLL|False InstPH|True")]
        // Modify: only what is not yet installed
        [InlineData("WinCCUnified_RT_SQL", ProductEnvironment.InstallMode.Modify, "FeatLocalLogging", SelectionAction.Install, InstallState.Local, "IsModifySetup|True IsDeinstall|False LangID|1033 Edition|MSSQL InstLL|False")]
        [InlineData("WinCCUnified_RT_SQL", ProductEnvironment.InstallMode.Modify, "FeatLocalLogging", SelectionAction.Install, InstallState.Absent, "InstLL|True")]
        public void SelectedFeaturesAreInstalled(String iniFolder, ProductEnvironment.InstallMode mode, String feature, SelectionAction action, InstallState state, String expected)
        {
            Dvd(iniFolder);
            Installer.ProductEnvironment.InstallationMode = mode;
            Feature(feature, action, state);

            Run("ProductSelection (Next)", "DisplayEula");

            Assert.Contains(expected, Assert.Single(Calls()));
        }

        [Fact]
        public void MissingVersionIniAbortsDialog()
        {
            // The frontend is laid out but no version.ini is written, so the step aborts the
            // dialog before any call.
            Dvd(null);

            Assert.Equal(InstallerError.AbortDialog, Run("ProductSelection (Next)", "DisplayEula").Error);
            Assert.Empty(Calls());
        }

        [Fact]
        public void MissingFrontendIsLoggedAsError()
        {
            // Without the script and symlink the step still returns Success, and the absence is
            // only logged as an error.
            Dvd(frontend: false);

            Assert.Equal(InstallerError.Success, Run("ProductSelection (Next)", "DisplayEula").Error);
            Assert.Contains("ERROR: File does not exist: " + BundleFolder + "/Prerequisites\\AddOn/ConfigurationFrontend.exe", ReadLog());
        }

        [Theory]
        [InlineData("EULA reached backward")]
        [InlineData("no WinCC Unified product")]
        [InlineData("FeatWinCCRTUA not selected")]
        public void NothingIsStarted(String setup)
        {
            Dvd();
            // The product code stays "{WinCCUnified-RT}" in every case. A backward arrival, a
            // changed product Name or FeatWinCCRTUA with NoAction each suffices to keep the
            // frontend from being called.
            String previous = setup == "EULA reached backward" ? "Summary (Previous)" : "ProductSelection (Next)";
            if (setup == "no WinCC Unified product")
                Unified.Name = "SIMATIC WinCC Runtime Advanced";
            if (setup == "FeatWinCCRTUA not selected")
                Feature("FeatWinCCRTUA", SelectionAction.NoAction);

            Assert.Equal(InstallerError.Success, Run(previous, "DisplayEula").Error);
            Assert.Empty(Calls());
        }

        [Fact]
        public void MajorVersionUpgradeRemovesOldConfiguration()
        {
            Dvd();
            Registry.SetValue(EditionMain, "Version", "02.00.00.00");
            String webConfigurator = Directory.CreateDirectory(Path.Combine(InstallPath, "WebConfigurator")).FullName;
            File.WriteAllText(Path.Combine(webConfigurator, "Configuration.xml"), "<Configuration />");
            File.WriteAllText(Path.Combine(webConfigurator, "Configuration_done.xml"), "<Configuration />");

            Run("ProductSelection (Next)", "DisplayEula");

            Assert.False(File.Exists(Path.Combine(webConfigurator, "Configuration.xml")));
            Assert.False(File.Exists(Path.Combine(webConfigurator, "Configuration_done.xml")));
            Assert.EndsWith("IsVersionMajorUpdate|true", Assert.Single(Calls()));
        }

        [Fact]
        public void SetupReportClosesLogForGood()
        {
            // The trailing "Finish" step must write nothing after the closing line, so the log
            // stays closed.
            Run("ProductSelection (Next)", "SetupReport", "Finish");

            Assert.EndsWith("****** Logging finished for 'SIA.Addon.ConfigurationFrontend' ******", ReadLog().TrimEnd());
        }

        /// <summary>
        /// Lays out an installed WinCC Unified (EditionMain's Path in the registry) holding the given files.
        /// </summary>
        String InstalledUnified(params String[] files)
        {
            // Under Mono, backslashes in the given names are plain characters in a file name, so
            // each file lies directly in this folder.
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
            // The Upd2 title is what lets "Billboards" clean up the installed Unified.
            Title("SIMATIC WinCC Unified PC Runtime V17.0 Upd2");
            String unified = InstalledUnified("bin\\Siemens.Runtime.HmiUnified.dll", "WebConfigurator\\de-DE\\ConfigurationFrontend.resources.dll", "bin\\NotListed.dll");
            // A running service, which the cleanup is expected to stop.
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

            // An audit license that is not a V17 version makes the cleanup keep even the listed
            // file.
            Assert.True(File.Exists(Path.Combine(unified, "bin\\Siemens.Runtime.HmiUnified.dll")));
            Assert.True(File.Exists(Path.Combine(unified, "bin\\GfxWinCCUnifiedAuditLicense.dll")));
        }
    }
}
