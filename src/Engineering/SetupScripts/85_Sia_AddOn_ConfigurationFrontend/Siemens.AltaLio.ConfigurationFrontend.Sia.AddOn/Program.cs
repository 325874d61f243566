/*
 * A setup add-on that reacts to installer notifications and, at one specific point, runs a
 * configuration front-end executable from the installation medium with arguments it derives from
 * the setup. ProcessNotification is called many times, and state is kept between calls in fields:
 * the navigation direction, once-only flags, GlobalParams and ComponentsToInstall. When the EULA
 * dialog starts in the forward direction and IsUnifiedToInstall confirms a relevant feature is
 * selected, it reads the bundle properties, a version.ini file, the command line and the feature
 * selections. It can remove old configuration files through HandleConfig, then starts the
 * front-end and waits for it to exit. For one detected update bundle, a "Billboards" notification
 * triggers Cleanup instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Sia.Engine;
using Siemens.Automation.Setup.Sia.Engine.AddOn;
using Siemens.Automation.Setup.Sia.Engine.BundleConfig;
using Siemens.Automation.Setup.Sia.Engine.Prod;
using Siemens.Automation.Setup.Sia.Engine.Prop;
using Siemens.Automation.Setup.Sia.Engine.Environ;
using System.Linq;

using System.Xml.Serialization;
using System.Net.NetworkInformation;


namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend
{
    /// <summary>
    /// Installer add-on entry point. The ISiaAddOn members only report fixed metadata, and all real
    /// work happens in ProcessNotification.
    /// </summary>
    public class Program : MessageSender, ISiaAddOn
    {
        /// <summary>
        /// Parameters gathered for the front-end. They are created on the first notification and
        /// kept for later calls, so values from an earlier EULA pass can remain.
        /// </summary>
        GlobalParams GParams;        
        ComponentsToInstall ToInstall;
        /// <summary>
        /// Set by notifications whose data contains "(Next)" or "(Previous)". It starts true, so
        /// the first EULA start counts as forward.
        /// </summary>
        bool LastDirectionForward = true;
        /// <summary>
        /// Becomes true once HandleConfig has run, so old configuration files are removed at most
        /// once per instance.
        /// </summary>
        bool ConfigHandled = false;
        bool IsVersionMajorUpdate = false;
        bool IsUpdate = false;
        /// <summary>
        /// Cleared at the setup report step, so the log is not reopened after that point.
        /// </summary>
        bool InitLogAllowed = true;
        /// <summary>
        /// Ensures Cleanup runs only for the first "Billboards" notification.
        /// </summary>
        bool FilesCleaned = false;
        /// <summary>
        /// Set while bundle titles are read during the EULA step. Cleanup can only fire on a
        /// "Billboards" notification that comes after that step.
        /// </summary>
        bool IsV17Upd2 = false;

        public Program() { }

        public InstallerResult ProcessNotification(Installer installer, InstallerAction step, AddOnNotificationContext context, Object data)
        {
            InstallerResult myRes = new InstallerResult(step, InstallerError.Success);

            // Lazy creation, because the installer may construct the add-on before any
            // notification arrives.
            if (GParams == null)
                GParams = new GlobalParams();
            if (ToInstall == null)
                ToInstall = new ComponentsToInstall();


            // The log is reopened on any later notification after CloseLog (for example after the
            // front-end has run), unless the setup report step has disabled it.
            if (Log.sw == null && InitLogAllowed)
            {
                Log.InitLog("SIA.Addon.ConfigurationFrontend");
                // Make sure target directory exists
                String tPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SCADAProjects");
                if (!Directory.Exists(tPath))
                    Directory.CreateDirectory(tPath);
            }

            if (data != null)
            {
                Log.WriteLine(String.Format("step:'{0}' \tcontext:'{1}' \tdata:'{2}'", step.ToString(), context.ToString(), data.ToString()));

                // Cleanup takes over this notification completely and returns Success, with no
                // further evaluation.
                if (!FilesCleaned && IsV17Upd2 && data.ToString() == "Billboards")       //handle files to clean first, 2nd step
                {
                    Log.WriteLine("Starting cleanup...");
                    FilesCleaned = true;
                    Cleanup();
                    return myRes;
                }

                // Closes the log for the rest of the setup. InitLogAllowed keeps the check above
                // from reopening it.
                if (context.ToString() == "Start" && data.ToString().Contains("SetupReport"))
                {
                    Log.WriteLine("Setup report step is starting. Closing logfile.");
                    InitLogAllowed = false;
                    Log.CloseLog();
                    return myRes;
                }

                // Set LastDirectionForward on navigation buttons
                if (data.ToString().Contains("(Next)"))
                    LastDirectionForward = true;
                if (data.ToString().Contains("(Previous)"))
                    LastDirectionForward = false;

                // Only continue when the EULA dialog is reached in forward direction
                if (context.ToString() != "Start" || data.ToString() != "DisplayEula" || !LastDirectionForward)
                    return myRes;

                // From here on, the notification is the forward start of the EULA dialog.
                Log.WriteLine("'Next' from product selection dialog reached.");

                // The ref arguments let IsUnifiedToInstall set the update flags stored in fields,
                // which HandleConfig reads later.
                if (!IsUnifiedToInstall(installer, ref IsVersionMajorUpdate, ref IsUpdate))
                {
                    Log.WriteLine("Unified is not to be installed! Exit Addon.");
                    return myRes;
                }

                // Edition starts as "TIA" and may be replaced below by "CT", "MSSQL", "ODK",
                // "Notifier" or "PH". The last check that matches wins, in the order the code
                // runs.
                GParams.Edition = "TIA";
                GParams.IsVersionMajorUpdate = IsVersionMajorUpdate;
                GParams.LangID = Installer.SetupLanguageId;
                GParams.InstallPath = "";
                GParams.ConfigManagerPath = "";
                GParams.SIAHasCalledMe = true;
                GParams.IsModifySetup = Installer.ProductEnvironment.InstallationMode == ProductEnvironment.InstallMode.Modify;
                GParams.IsDeinstall = Installer.ProductEnvironment.InstallationMode == ProductEnvironment.InstallMode.UnInstall;
                GParams.BundleFolder = "";
                GParams.TIAEdition = "RTUA";

                // Each bundle property is checked against both names, so the title and folder can
                // appear in any order.
                foreach (var bk in Installer.BundleProperties.Values)
                {
                    if (bk.Name == "BUNDLETITLE")
                    {
                        Log.WriteLine("Found Bundle to install: " + bk.Value);
                        // Titles that match neither text keep the default "RTUA".
                        if (bk.Value.Contains("SIMATIC WinCC Unified PC"))
                            GParams.TIAEdition = "RTUA";
                        else if (bk.Value.Contains("SIMATIC TIA Portal V17 WinCC BCA"))
                            GParams.TIAEdition = "WINCCCA";

                        // Any title containing "Upd" marks an update, while only "V17.0 Upd2" also
                        // enables the later Cleanup.
                        if (bk.Value.Contains("Upd"))
                        {
                            GParams.IsUpdate = true;
                            Log.WriteLine("Update detected! (" + bk.Value + ")");

                            if (bk.Value.Contains("V17.0 Upd2"))
                                IsV17Upd2 = true;
                        }
                    }
                    if (bk.Name == "BUNDLEFOLDER")
                    {
                        // A folder that contains the update subfolder is skipped, so only a
                        // non-update bundle folder supplies the paths below.
                        if (Directory.Exists(Path.Combine(bk.Value, "WinCCUnified_RT_UPD")))      //we also find this in updates
                            continue;

                        Log.WriteLine("Found Bundle Folder: " + bk.Value);
                        GParams.BundleFolder = bk.Value;                        
                        GParams.ConfigFrontendOnDVDPath = Path.Combine(bk.Value, "Prerequisites\\AddOn");
                        // Candidate version.ini files are tried in order, and the first existing
                        // one is used. Edition is set as each of the last two is tried, so it ends
                        // "CT" if the fourth path exists and "MSSQL" if only the fifth does.
                        string iniFile = Path.Combine(bk.Value, "WinCCUA_RT\\media\\version.ini");
                        if (!File.Exists(iniFile))
                            iniFile = Path.Combine(bk.Value, "WinCCUnified_RT\\media\\version.ini");
                        if (!File.Exists(iniFile))
                            iniFile = Path.Combine(bk.Value, "ODKRemote\\media\\version.ini");
                        if (!File.Exists(iniFile))
                        {
                            iniFile = Path.Combine(bk.Value, "WinCCUA_ES\\media\\version.ini");
                            GParams.Edition = "CT";
                        }
                        if (!File.Exists(iniFile))
                        {
                            iniFile = Path.Combine(bk.Value, "WinCCUnified_RT_SQL\\media\\version.ini");
                            GParams.Edition = "MSSQL";
                        }
                        // With no version.ini in any candidate folder, the dialog is aborted and
                        // nothing is launched.
                        if (!File.Exists(iniFile))
                            return new InstallerResult(step, InstallerError.AbortDialog);

                        foreach (String aLine in File.ReadAllLines(iniFile))
                            if (aLine.StartsWith("PathAnchor"))
                            {
                                // Takes the text between the first and second "=" and trims it.
                                // For example, "PathAnchor = Foo\Bar" gives InstallDir\Foo\Bar,
                                // and only the first PathAnchor line counts.
                                GParams.InstallPath = Path.Combine(Installer.InstallDir, aLine.Split('=')[1].Trim());
                                // Maps the 32-bit folder name to the 64-bit one. For example,
                                // "C:\Program Files (x86)\X" becomes "C:\Program Files\X".
                                GParams.InstallPath = GParams.InstallPath.Replace("Program Files (x86)", "Program Files");
                                break;
                            }
                    }
                }

                // Make sure once-items only are executed once (method may be called repeatedly)
                if (!ConfigHandled && IsVersionMajorUpdate)
                {
                    // Version upgrade found: Remove old config + xml files
                    ConfigHandled = true;   // Make sure this is done only once                    
                    // It runs after InstallPath has been read from version.ini, so HandleConfig
                    // can look in that installation's WebConfigurator folder.
                    HandleConfig(installer, GParams.InstallPath, false, GParams.BundleFolder); // false = already tested in "IsUnifiedToInstall", so do not test again (IsVersionMajorUpdate may be false at that time)
                }

                // Both values come only from a qualifying BUNDLEFOLDER property. Without one, the
                // dialog is aborted.
                if (GParams.ConfigFrontendOnDVDPath == "" || GParams.InstallPath == "")
                    return new InstallerResult(step, InstallerError.AbortDialog);

                // Set for completeness, but it is not part of the argument string passed to the
                // front-end.
                GParams.ConfigManagerPath = Path.Combine(GParams.InstallPath, "WebConfigurator");

                // check ODK manually
                foreach (Product prod in Installer.ProductEnvironment.Products)
                    if (prod.ProductCode.ToLower().Contains("odkremote")) { GParams.Edition = "ODK"; }

                // Matching is by case-insensitive substring, so "/quiet" also counts as silent
                // because it contains "/q".
                foreach (string s in Installer.CommandLine.ToArray())
                {
                    if (s.ToLower().Contains("/q") || s.ToLower().Contains("/silent"))
                        GParams.SIAWasCalledSilent = true;

                    if (s.ToLower().Contains("notifier"))
                        GParams.Edition = "Notifier";
                }

                // Records whether any product exposes the local logging feature, which decides the
                // default applied after the loop.
                bool foundLocalLogging = false;
                foreach (var tProdItem in Installer.ProductEnvironment.Products)
                {
                    foreach (var tSubItem in tProdItem.Features)
                    {
                        // In modify mode, a feature counts only if it is being newly installed:
                        // its action is Install and it is not already installed locally.
                        if (GParams.IsModifySetup)
                        {
                            if (tSubItem.Name == "FeatLocalLogging")
                            {
                                foundLocalLogging = true;
                                Log.WriteLine("FeatLocalLogging found.");
                                if (tSubItem.Action == SelectionAction.Install && tSubItem.InstallState != InstallState.Local)
                                {
                                    ToInstall.LocalLogging = true;
                                }
                                else
                                {
                                    Log.WriteLine("FeatLocalLogging is not to be installed, or is already installed.");
                                }
                            }

                            if (tSubItem.Name == "FeatProcessHistorianComponent")
                            {
                                GParams.Edition = "PH";
                                if (tSubItem.Action == SelectionAction.Install && tSubItem.InstallState != InstallState.Local)
                                    ToInstall.PH = true;
                            }
                        }

                        // This is the first time installation.
                        else
                        {
                            // On a first installation, the whole notification ends with Success
                            // and no front-end run if the main runtime feature is being
                            // uninstalled or has no action.
                            if (tSubItem.Name == "FeatWinCCRTUA")
                            {
                                if (tSubItem.Action == SelectionAction.Uninstall || tSubItem.Action == SelectionAction.NoAction)
                                    return myRes;
                            }

                            if (tSubItem.Name == "FeatLocalLogging")
                            {
                                foundLocalLogging = true;
                                Log.WriteLine("FeatLocalLogging found.");
                                if (tSubItem.Action == SelectionAction.Install)
                                {
                                    ToInstall.LocalLogging = true;
                                }
                                else
                                {
                                    Log.WriteLine("FeatLocalLogging is not to be installed.");
                                }
                            }

                            if (tSubItem.Name == "FeatProcessHistorianComponent")
                            {
                                GParams.Edition = "PH";
                                // Finding the history feature also counts as finding local
                                // logging, so the default below does not force local logging on.
                                foundLocalLogging = true;
                                if (tSubItem.Action == SelectionAction.Install)
                                    ToInstall.PH = true;
                            }
                        }
                    }
                }
                Log.WriteLine("Evaluated Edition: " + GParams.Edition);

                // If no logging feature was seen, local logging defaults to on, except for the
                // "CT" and "Notifier" editions.
                if (!foundLocalLogging && GParams.Edition!="CT" && GParams.Edition != "Notifier")
                    ToInstall.LocalLogging = true;

                // Call configuration frontend
                String confPath = Path.Combine(GParams.ConfigFrontendOnDVDPath, "ConfigurationFrontend.exe");
                // A missing executable is logged but still returns Success, so setup continues
                // without configuration.
                if (!File.Exists(confPath))
                {
                    Log.WriteLine("ERROR: File does not exist: " + confPath);
                    return myRes;
                }

                // This runs after the default above, so the "TIA" edition always passes InstLL as
                // False.
                if (GParams.Edition == "TIA")
                    ToInstall.LocalLogging = false;

                String qInstallTo = "\"" + GParams.InstallPath + "\"";
                // Builds space-separated Key|Value pairs, and only InstPath is quoted so spaces in
                // it survive. Booleans format as "True"/"False", except IsVersionMajorUpdate,
                // which is written as lowercase "true"/"false".
                String param = String.Format("InstPath|{0} IsModifySetup|{1} IsDeinstall|{2} LangID|{3} Edition|{4} InstLL|{5} InstPH|{6} CalledSilent|{7} TIAEdition|{8} IsVersionMajorUpdate|{9}", qInstallTo, GParams.IsModifySetup, GParams.IsDeinstall, GParams.LangID, GParams.Edition, ToInstall.LocalLogging, ToInstall.PH, GParams.SIAWasCalledSilent, GParams.TIAEdition, GParams.IsVersionMajorUpdate?"true":"false");
                
                ProcessStartInfo start = new ProcessStartInfo(confPath, param);
                start.WorkingDirectory = GParams.ConfigFrontendOnDVDPath;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                start.UseShellExecute = false;
                // With redirected streams, no shell and no window, the front-end starts without a
                // console window.
                start.CreateNoWindow = true;
                Log.WriteLine("Calling: " + start.FileName);
                Log.WriteLine("Parameter: " + start.Arguments);
                // The log is closed so the writer is released before the front-end runs. The next
                // notification reopens it at the top of this method.
                Log.CloseLog();

                try
                {
                    Process proc = Process.Start(start);
                    // Blocks this notification until the front-end exits. Any exception while
                    // starting or waiting is discarded, and the result stays Success.
                    proc.WaitForExit();
                }
                catch (System.Exception)
                {
                }

                return myRes;
            }

            // Notifications without data are ignored.
            return myRes;
        }

        //in case of a V17 upd2, we faced some issues since the airlockfiles contains some more components.
        //In addition, the WinCCUnified_RT path is now stored in HKLM.
        //To resolve this issue, we kill processses and delete some files manually 
        private void Cleanup()
        {
            // Reads the installation path from the registry. The null default covers a missing
            // value.
            string Unified_Path = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Siemens\\Automation\\_InstalledSW\\WinCCUnified\\EditionMain", "Path", null);
            if (Unified_Path==null || Unified_Path=="")
            {
                Log.WriteLine("Unified install path not found in registry. Cleanup cannot be done.");
                return;
            }

            // Services are stopped and processes ended before the deletions below, because Windows
            // usually cannot delete a file that a running process has loaded.
            ServiceManagement.StopService("WCCILScsService", 120000, true);
            ServiceManagement.StopService("REPExcelToPDFService.exe", 20000, true);
            ServiceManagement.StopService("TraceLogger_WinCC_Unified_PC", 20000,true);
            ServiceManagement.StopService("TraceProfiler_WinCC_Unified_PC", 20000, true);
            try
            {
                // A single try block covers all kills, so the first exception skips every
                // remaining kill. Reading MainModule can throw for processes the caller cannot
                // inspect.
                foreach (Process proc in Process.GetProcessesByName("ConfigurationManager")) { proc.Kill(); }
                foreach (Process proc in Process.GetProcessesByName("WinCC_CertManager")) { proc.Kill(); }
                foreach (Process proc in Process.GetProcessesByName("REPExcelToPDFHost")) { proc.Kill(); }
                foreach (Process proc in Process.GetProcessesByName("SIMATICRuntimeManager")) { proc.Kill(); }
                foreach (Process proc in Process.GetProcessesByName("RTILtraceViewer")) { proc.Kill(); }
                foreach (Process proc in Process.GetProcessesByName("node"))
                {
                    if (proc.MainModule.FileName.ToLower().Contains("repexceltopdfservice"))
                        proc.Kill();
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLine("Exception killing processes: " + ex.Message);
            }
            // All entries are relative to the installation path read from the registry above.
            List<string> toDelete = new List<string>(new string[]{
                @"bin\GfxWinCCUnifiedAuditLicense.dll",
@"bin\GfxWinCCUnifiedLoggingTagLicense.dll",
@"bin\GfxWinCCUnifiedRTCollaborationLicense.dll",
@"bin\GfxWinCCUnifiedSessionLicense.dll",
@"bin\HmiUnifiedRtContextLogging.dll",
@"bin\IOWAGfxContextLoggingSource.dll",
@"bin\IOWAGfxSystemDiagnosticSource.dll",
@"bin\PIBackupRegistrationSource.dll",
@"bin\PISqlObjectModelPersistency.dll",
@"bin\ScriptAlarmLoggingObjectModel.dll",
@"bin\ScriptConnectionObjectModel.dll",
@"bin\ScriptDatabaseAccessObjectModel.dll",
@"bin\ScriptTagLoggingObjectModel.dll",
@"bin\Siemens.Runtime.HmiUnified.AlarmLogging.dll",
@"bin\Siemens.Runtime.HmiUnified.Alarms.dll",
@"bin\Siemens.Runtime.HmiUnified.Connections.dll",
@"bin\Siemens.Runtime.HmiUnified.ContextLogging.dll",
@"bin\Siemens.Runtime.HmiUnified.dll",
@"bin\Siemens.Runtime.HmiUnified.PlantModel.dll",
@"bin\Siemens.Runtime.HmiUnified.TagLogging.dll",
@"bin\Siemens.Runtime.HmiUnified.Tags.dll",
@"bin\SIMATICRuntimeManagerLangchs.dll",
@"bin\SIMATICRuntimeManagerLangdeu.dll",
@"bin\SIMATICRuntimeManagerLangDev.dll",
@"bin\SIMATICRuntimeManagerLangenu.dll",
@"bin\SIMATICRuntimeManagerLangesn.dll",
@"bin\SIMATICRuntimeManagerLangfra.dll",
@"bin\SIMATICRuntimeManagerLangita.dll",

@"WebConfigurator\Siemens.AltaLio.Configuration.dll",
@"WebConfigurator\de-DE\ConfigurationFrontend.resources.dll",
@"WebConfigurator\en-US\ConfigurationFrontend.resources.dll",
@"WebConfigurator\es-ES\ConfigurationFrontend.resources.dll",
@"WebConfigurator\fr-FR\ConfigurationFrontend.resources.dll",
@"WebConfigurator\it-IT\ConfigurationFrontend.resources.dll",
@"WebConfigurator\zh-CHS\ConfigurationFrontend.resources.dll",
@"WebConfigurator\de-DE\WinCC_CertManager.resources.dll",
@"WebConfigurator\en-US\WinCC_CertManager.resources.dll",
@"WebConfigurator\es-ES\WinCC_CertManager.resources.dll",
@"WebConfigurator\fr-FR\WinCC_CertManager.resources.dll",
@"WebConfigurator\it-IT\WinCC_CertManager.resources.dll",
@"WebConfigurator\zh-CHS\WinCC_CertManager.resources.dll",

@"WCCIL_CC\WinCCUnified\CustomControls\{9BA2ACF0-39B3-465B-8E10-28301ED605C5}.zip",
@"WCCIL_CC\WinCCUnified\CustomControls\{894AD6A7-6155-424B-AA9D-7E77FD174D24}.zip",
@"WCCIL_CC\WinCCUnified\CustomControls\{973E4613-DFA5-7D4C-1549-567968D56A01}.zip"});

            // The first entry doubles as a version probe. If it exists, deletion continues only
            // when the file major part is 300 and the minor part is at most 2. For example, 300.1
            // continues, 300.3 stops and 299.5 stops. If the file is absent, deletion goes ahead.
            string file = Path.Combine(Unified_Path, toDelete[0]);
            if (File.Exists(file))
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                int buildVersion = myFileVersionInfo.FileMajorPart;
                if (buildVersion != 300)
                {
                    Log.WriteLine("Not a V17 Update. Do not handle files.");
                    return;
                }
                else if (myFileVersionInfo.FileMinorPart > 2)
                {
                    Log.WriteLine("V17 Upd2 already installed. Do not handle files.");
                    return;
                }
            }
            // Each deletion has its own try, so one locked or protected file does not stop the
            // rest.
            foreach(string sfile in toDelete)
            {                
                file = Path.Combine(Unified_Path, sfile);
                if (File.Exists(file))
                {
                    Log.WriteLine("Handling: "+file);                                          
                    try
                    {
                        File.Delete(file);                                               
                    }
                    catch (System.Exception ex)
                    {
                        Log.WriteLine("Exception handling '"+file+"' : " + ex.Message);
                    }
                }
                else
                {
                    Log.WriteLine("File not found: " + file);
                }
            }
        }

        /// <summary>
        /// Check whether the WinCC Unified Runtime or Art DVD is to be installed
        /// </summary>
        private bool IsUnifiedToInstall(Installer installer, ref bool isVersionMajorUpdate, ref bool isUpdate)
        {
            // Walks the installer's products and returns at the first selected matching feature,
            // so the order of products and features decides the result.
            foreach (var aProdItem in Installer.ProductEnvironment.Products)
            {
                // Only look at Unified products
                if (!aProdItem.Name.ToLower().Contains("wincc unified")) continue;

                // Only products whose name contains the filtered text reach this point.
                Log.WriteLine("Found Unified product on installation medium: '" + aProdItem.Name+"'");
                foreach (var aSubItem in aProdItem.Features)
                {
                    Log.WriteLine("Found Unified product feature: '" + aSubItem.Name + "': "+ aSubItem.Action);

                    // FeatUpdate represents Unified Update
                    if (aSubItem.Name == "FeatUpdate")
                    {
                        // Returns before the registry check, so isVersionMajorUpdate stays
                        // unchanged for update bundles.
                        isUpdate = true;
                        return true;
                    }
                                        
                    // Is RT/CT version to be installed?
                    if (!(aSubItem.Name == "FeatWinCCRTUnified" || aSubItem.Name == "FeatWinCCUnified_RT" || aSubItem.Name == "FeatUpdate" || aSubItem.Name.ToLower().Contains("winccua_esXXXX") || aSubItem.Name.ToLower().Contains("winccunified_esXXXX")))
                        continue;

                    // Has RT/CT version been found?
                    String val = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Siemens\\Automation\\_InstalledSW\\WinCCUnified\\EditionMain", "Version", "");
                    // Registry.GetValue returns null when the key itself is absent, so null is
                    // mapped to an empty string.
                    if (val == null) 
                        val = "";
                    // A major update requires both an installed version starting with "02" and a
                    // bundle release starting with "V17".
                    if (val.StartsWith("02"))
                    {
                        Log.WriteLine("Found already installed V16 Unified RT version: " + val);
                        if (Installer.SiaEnvironment.BundleRelease.StartsWith("V17")) 
                        {
                            Log.WriteLine("Unified RT V17 is to be installed => Is major version upgrade.");
                            isVersionMajorUpdate = true;
                        }
                    }
                    
                    // Is selected for install or re-install?
                    if (aSubItem.Action.ToString() == "Reinstall" || aSubItem.Action.ToString() == "AddLocal")
                        return true;
                }
            }

            // False when no matching feature is marked Reinstall or AddLocal, which makes
            // ProcessNotification stop before launching the front-end.
            return false;
        }

        /// <summary>
        /// Remove Configuration.xml and Configuration_done.xml in the WebConfigurator folder on a major version update
        /// </summary>
        private void HandleConfig(Installer installer, String installPath, Boolean CheckFirst, String BundleFolderPath)
        {
            // Set first, so even the early returns below count as handled.
            ConfigHandled = true;

            // With CheckFirst true, the selection check runs again and can refresh the update
            // flags before they are tested.
            if (CheckFirst && !IsUnifiedToInstall(installer, ref IsVersionMajorUpdate, ref IsUpdate))
            {
                Log.WriteLine("Unified is not to be installed! Exit Addon.");
                return;
            }

            // no need to handle configfiles in case it is not a version major update
            if (!IsVersionMajorUpdate)
            {
                // Outside a major update, the existing configuration files are kept.
                Log.WriteLine("No major version update. Do not handle config files.");
                return;
            }

            Log.WriteLine("Handling config files...");
            

            // An empty path falls back to a fixed default folder. Otherwise WebConfigurator is
            // appended to the installation path.
            if (installPath == "")
                installPath = "C:\\Program Files\\Siemens\\Automation\\WinCCUnified\\WebConfigurator";
            else
                installPath = Path.Combine(installPath, "WebConfigurator");

            // Can be there if coming from WinCC Unified projects install page or SIA install runs more than one time
            if (File.Exists(Path.Combine(installPath, "Configuration.xml")))
                    File.Delete(Path.Combine(installPath, "Configuration.xml"));

            // Either frontend did not finish properly or configurator has not been called.
            if (File.Exists(Path.Combine(installPath, "Configuration_done.xml")))
                File.Delete(Path.Combine(installPath, "Configuration_done.xml"));
           
            
        }

        #region ISiaAddOn Members

        /// <summary>
        /// Fixed metadata reported to the installer. None of it affects how notifications are
        /// processed.
        /// </summary>
        public string GetAddOnName()
        {
            return "My Addon";
        }

        public string GetAddOnAuthor()
        {
            return "Siemens AG";
        }

        public CVersion GetAddOnVersion()
        {
            return new CVersion("1.0.0.0");
        }

        public CVersion GetMinimalRequiredSiaVersion()
        {
            // Minimum version of the host installer that this add-on declares it needs.
            return new CVersion("400");
        }

        /// <summary>
        /// No setup is done here. The shared state is built lazily in ProcessNotification.
        /// </summary>
        public InstallerResult InitializeAddOn(Installer installer)
        {
            return new InstallerResult(InstallerAction.None, InstallerError.Success);
        }

        /// <summary>
        /// Returns an empty product code, so no bundle product is named.
        /// </summary>
        public string GetBundleProductCode()
        {
            return "";
        }
        #endregion

    }

    /// <summary>
    /// Parameters shared between the notification steps. InstallPath, IsModifySetup, IsDeinstall,
    /// LangID, Edition, TIAEdition, SIAWasCalledSilent and IsVersionMajorUpdate go into the
    /// front-end argument string.
    /// </summary>
    public class GlobalParams
    {
        internal String BundleFolder;
        public String Edition = "";
        public String TIAEdition = "";
        public Boolean SIAHasCalledMe = true;
        public Boolean SIAWasCalledSilent = false;
        public String ConfigManagerPath = "";
        public String ConfigFrontendOnDVDPath = "";
        public String PLFConfigPath = "";
        public String InstallPath = "";
        /// <summary>
        /// The default is replaced by the setup language during the EULA step.
        /// </summary>
        public int LangID = 1033;
        public Boolean IsCalledFromAddon = false;
        internal bool IsVersionMajorUpdate;
        public Boolean IsModifySetup = false;
        public Boolean IsDeinstall = false;
        internal bool IsUpdate = false;
    }

    /// <summary>
    /// Component choices passed to the front-end. Only PH and LocalLogging are set and passed, as
    /// InstPH and InstLL.
    /// </summary>
    public class ComponentsToInstall
    {
        public Boolean PH = false;
        public Boolean LocalLogging = false;
        public Boolean UMC = true;
        public Boolean UA_RT = true;
        public Boolean UA_ES = true;
        public Boolean UA_ES_ODK = true;
        public Boolean UA_RT_ODK = true;
        public Boolean SQL2014 = false;
    }



}
