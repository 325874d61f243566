using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Siemens.Automation.Setup.Sia.Engine;
using Siemens.Automation.Setup.Sia.Engine.AddOn;
using Siemens.Automation.Setup.Sia.Engine.BundleConfig;
using Siemens.Automation.Setup.Sia.Engine.Environ;
using Siemens.Automation.Setup.Sia.Engine.Prod;
using Siemens.Automation.Setup.Sia.Engine.Prop;
using Xunit;

// Installer's members and Log are static
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend.Tests
{
    /// <summary>
    /// A setup as SIA runs it: ProgramData, the registry (MONO_REGISTRY_PATH), the bundle folder and
    /// the install directory in temporary folders, and Installer filled anew for each test.
    /// </summary>
    public abstract class SetupFixture
    {
        /// <summary>
        /// The tests set the Path and Version of the installed WinCC Unified under this key.
        /// </summary>
        protected const String EditionMain = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Siemens\\Automation\\_InstalledSW\\WinCCUnified\\EditionMain";
        protected const String Services = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\";
        static readonly String Root = Path.Combine(Path.GetTempPath(), "ConfigurationFrontend.Tests");
        /// <summary>
        /// ProgramData is set to Root plus "/", so this is ProgramData followed by a backslash
        /// path. Under Mono, the backslash part is a single file name in Root.
        /// </summary>
        static readonly String LogFile = Root + "/\\Siemens\\Automation\\Logfiles\\Setup\\ConfigurationFrontend.log";

        static SetupFixture()
        {
            // This runs once per test run, which wipes what an earlier run left.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("ProgramData", Root + "/");
            // Mono keeps registry keys as files under this folder, so the tests write no system
            // registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets fresh folders and a Unified
        /// with no features.
        /// </summary>
        protected readonly String BundleFolder = NewFolder();
        protected readonly String InstallDir = NewFolder();
        protected readonly Product Unified = new Product { ProductCode = "{WinCCUnified-RT}", Name = "SIMATIC WinCC Unified PC Runtime" };
        protected readonly Program AddOn = new Program();

        protected SetupFixture()
        {
            // Closes the previous test's log before deleting the file, so each test reads only its
            // own lines.
            Log.CloseLog();
            File.Delete(LogFile);
            // Passing false means no exception is thrown when the keys do not exist yet, as on the
            // first test.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);

            Installer.SetupLanguageId = 1033;
            Installer.InstallDir = InstallDir;
            // Installer's members are static, so they are replaced anew here rather than carried
            // over from the last test.
            Installer.CommandLine = new List<String>();
            Installer.BundleProperties = new Dictionary<String, BundleProperty>();
            Title("SIMATIC WinCC Unified PC Runtime V17");
            Installer.BundleProperties["BUNDLEFOLDER"] = new BundleProperty("BUNDLEFOLDER", BundleFolder);
            Installer.ProductEnvironment = new ProductEnvironment();
            Installer.ProductEnvironment.Products.Add(Unified);
            Installer.SiaEnvironment = new SiaEnvironment { BundleRelease = "V17.0.0.0" };
            // Every test starts with FeatWinCCRTUnified selected as AddLocal.
            Feature("FeatWinCCRTUnified", SelectionAction.AddLocal);
        }

        protected static String NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gives a new folder.
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Where the frontend is to install: InstallDir and the PathAnchor of the version.ini.
        /// </summary>
        protected String InstallPath { get { return Path.Combine(InstallDir, "WinCCUnified"); } }

        protected static void Title(String title)
        {
            Installer.BundleProperties["BUNDLETITLE"] = new BundleProperty("BUNDLETITLE", title);
        }

        protected void Feature(String name, SelectionAction action, InstallState state = InstallState.Absent)
        {
            Unified.Features.Add(new Feature { Name = name, Action = action, InstallState = state });
        }

        /// <summary>
        /// Lays out the DVD: the version.ini of the given folder, and a ConfigurationFrontend.exe that
        /// records each call's arguments. Under Mono a backslash is part of a file name, while Process.Start
        /// turns it into a slash: hence the file WinCCUA_RT\media\version.ini and the symlink Prerequisites\AddOn.
        /// </summary>
        protected void Dvd(String iniFolder = "WinCCUA_RT", bool frontend = true)
        {
            if (iniFolder != null)
                File.WriteAllText(Path.Combine(BundleFolder, iniFolder + "\\media\\version.ini"), "[Setup]\r\nPathAnchor=WinCCUnified\r\n");
            if (!frontend)
                return;
            Directory.CreateDirectory(Path.Combine(BundleFolder, "Prerequisites/AddOn"));
            // calls.txt is a relative path, so Calls finds it only when the frontend runs with
            // Prerequisites/AddOn as its working directory.
            File.WriteAllText(Path.Combine(BundleFolder, "Prerequisites/AddOn/ConfigurationFrontend.exe"), "#!/bin/sh\necho \"$*\" >> calls.txt\n");
            // chmod makes the script executable, and the link makes the name with the backslash
            // lead to the real folder.
            ProcessStartInfo sh = new ProcessStartInfo("sh", "-c \"chmod +x Prerequisites/AddOn/ConfigurationFrontend.exe && ln -s Prerequisites/AddOn 'Prerequisites\\AddOn'\"");
            sh.WorkingDirectory = BundleFolder;
            sh.UseShellExecute = false;
            // Waits so that the mode and the link exist before the add-on runs.
            Process.Start(sh).WaitForExit();
        }

        /// <summary>
        /// The frontend's calls, one line of arguments each.
        /// </summary>
        protected String[] Calls()
        {
            String calls = Path.Combine(BundleFolder, "Prerequisites/AddOn/calls.txt");
            // No file means the frontend was never called.
            return File.Exists(calls) ? File.ReadAllLines(calls) : new String[0];
        }

        /// <summary>
        /// Sends Start notifications with the given data, as SIA does at each dialog; returns the last result.
        /// </summary>
        protected InstallerResult Run(params String[] steps)
        {
            InstallerResult result = null;
            foreach (String data in steps)
                result = AddOn.ProcessNotification(new Installer(), InstallerAction.None, AddOnNotificationContext.Start, data);
            return result;
        }

        protected static String ReadLog()
        {
            // ReadWrite sharing lets the read succeed while the log may still hold the file open
            // for writing.
            using (StreamReader reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
