using System;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend
{
    public static class ServiceManagement
    {
        /// <summary>
        /// Starts a windows service and handles exceptions. No exception is
        /// thrown to the calling function.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        /// service defined in a windows manifest file.</param>
        /// <param name="timeoutMilliseconds">Time in millisenconds to
        /// wait for the service to react.</param>
        public static void StartService(string serviceName, int timeoutMilliseconds, bool TraceOnSuccess=true)
        {
            // Check service is existent
            if (!IsServiceInstalled(serviceName, "Start service"))
                return;

            try
            {
                ServiceController service = new ServiceController(serviceName);
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // Only a Stopped service is started. Pending or paused states go to the last
                // branch, which logs and does not wait.
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                    // If the timeout elapses, WaitForStatus throws, and the catch below logs the
                    // exception and the current state.
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    // Sleep a second and get the new state of the service.
                    Thread.Sleep(1000);
                    // ServiceController caches Status, so without Refresh this would still show
                    // the value read before Start.
                    service.Refresh();
                    ServiceControllerStatus state = service.Status;

                    if (state != ServiceControllerStatus.Running)
                        Log.WriteLine("Starting service '" + serviceName +
                            "' FAILED. Actual state: " + state.ToString(), Severity.Warning);
                    else
                        Log.WriteLine("Service was started: '" + serviceName + "'", Severity.Information);
                }
                else if (service.Status == ServiceControllerStatus.Running)
                {
                    // TraceOnSuccess only suppresses this "already running" message. A real start
                    // is always logged.
                    if (TraceOnSuccess)
                        Log.WriteLine("Start service '" + serviceName + "': Service already in state 'Running'", 
                            Severity.Information);
                }
                else
                {
                    Log.WriteLine("Starting service '" + serviceName +
                        "' not possible. Service is currently in state " + service.Status.ToString(), Severity.Warning);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine("Exception while starting service: '" + serviceName + "': " +
                    ex.Message, Severity.Warning);

                // Trace service state
                TraceServiceState(serviceName);
            }
        }

        /// <summary>
        /// Stops a windows service, kills it on fallback and logs the service
        /// state at the end. No exception is thrown to the calling function.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        /// service defined in a windows manifest file.</param>
        /// <param name="timeoutMilliseconds">Time in millisenconds to
        /// wait for the service to react.</param>
        public static void StopService(string serviceName, int timeoutMilliseconds, bool TraceOnSuccess = true)
        { 
            // Check service is existent
            if (!IsServiceInstalled(serviceName, "Stop service"))
                return;

            // These are created outside the try because service is read again after both try
            // blocks.
            ServiceController service = new ServiceController(serviceName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            bool OK = false;

            try
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    if (TraceOnSuccess)
                        Log.WriteLine("Stop service '" + serviceName +
                            "': Service is already stopped.", Severity.Information);
                    OK = true;
                }

                else if (service.Status == ServiceControllerStatus.Running)
                {
                    // Stop service
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                    // Sleep a half second and get the new state of the service.
                    Thread.Sleep(500);
                    service.Refresh();

                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        Log.WriteLine("Service was stopped: '" + serviceName + "'", Severity.Information);
                        OK = true;
                    }
                }
                else
                {
                    // Any state other than Stopped or Running, such as a pending or paused state,
                    // still gets a Stop attempt. If Stop throws, the exception is caught below.
                    Log.WriteLine("Stop service: TRY to stop service '" + serviceName + 
                    "' in state: " + service.Status.ToString(), Severity.Information);

                    // Stop service
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                    // Sleep a half second and get the new state of the service.
                    Thread.Sleep(500);
                    service.Refresh();

                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        Log.WriteLine("Service successfully stopped: '" + serviceName + "'");
                        OK = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Exception while stopping service: '" + serviceName + "': " +
                    ex.Message, Severity.Warning);

                // Trace service state
                TraceServiceState(serviceName);
            }

            // OK is also false when WaitForStatus timed out, because its TimeoutException is
            // caught above before OK is set.
            if (!OK)
                Log.WriteLine("Stop service '" + serviceName + "' FAILED. Actual state: " +
                service.Status.ToString() + ". Try killing image process...", Severity.Warning);

            // Kill service image path EXE (if existent):
            // Get image file path from service registry ("HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services")
            // Remove leading and passing """ (always contained in the registred path)
            // Get ONLY the first of the possible paths and arguments (SafeLinker etc.) within the registered image path string
            string ImageName = "";
            // The kill step below runs after every stop attempt, including when OK is true and the
            // service is already stopped.
            bool Killed = false;
            string ImagePath = "";
            try
            {
                string srvPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + serviceName;
                string Path = (string)Registry.GetValue(srvPath, "ImagePath", null);
                if (Path != null && Path != "")
                {
                    // Remove leading and passing """ (always contained in the registred path)
                    // Get ONLY the first of the paths and argument within the ServiceClient ImagePath string
                    ImagePath = Path.StartsWith("\"") ? Path.Split(new char[] {'"'})[1] : Path.Split(new char[] {' '})[0];

                    // Only paths with a drive colon are accepted, so a registry value such as
                    // "%SystemRoot%\x.exe", or an empty token, is logged and no process is killed.
                    if (ImagePath.Length == 0 || !ImagePath.Contains(":"))
                    {
                        Log.WriteLine("Stop service '" + serviceName + "': Registry contains invalid image path: '" + Path + "'");
                    }
                    else
                    {
                        // Get file name of image path:
                        ImageName = System.IO.Path.GetFileName(ImagePath);

                        if (ImageName != "")
                        {
                            // The match is by process name only, so every running process with
                            // this file name is killed, whatever folder it was started from.
                            foreach (Process proc in Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(ImagePath)))
                            {
                                Log.WriteLine(String.Format("Stop service: Killing still running image process '{0}' (PID {1})",
                                    proc.ProcessName, proc.Id));

                                proc.Kill();
                                Killed = true;
                            }

                            // Get processes again and check/kill if still running
                            foreach (Process proc in Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(ImagePath)))
                            {
                                Log.WriteLine(String.Format("Still running after killing process: '{0}' (PID {1})",
                                    proc.ProcessName, proc.Id));

                                proc.Kill();
                            }
                        }
                    }
                }
                else
                {
                    Log.WriteLine("Service has no ImagePath entry in registry: '" + srvPath + "'", Severity.Warning);
                    // This return skips the final refresh and the state log below.
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Exception while killing service image process: '" + ImagePath + "': " + ex.Message, Severity.Warning);
            }

            Thread.Sleep(500);
            service.Refresh();
            if (Killed)
                Log.WriteLine("Stop service '" + serviceName + "': Service state after killing image process: " + service.Status.ToString(), Severity.Warning);


        }

        /// <summary>
        /// Restarts a windows service. No exception is
        /// thrown to the calling function.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        /// service defined in a windows manifest file.</param>
        /// <param name="timeoutMilliseconds">Time in millisenconds to
        /// wait for the service to react.</param>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        { 
            // Check service is existent
            if (!IsServiceInstalled(serviceName, "Restart service"))
                return;

            ServiceController service = new ServiceController(serviceName);
            // If the stop fails, StartService below sees a non-Stopped state and only logs a
            // warning.
            if (service.Status != ServiceControllerStatus.Stopped)
                StopService(serviceName, timeoutMilliseconds, false);

            StartService(serviceName, timeoutMilliseconds, false);

            // Status was cached at construction, so Refresh is needed to report the state after
            // the restart.
            service.Refresh();
            ServiceControllerStatus state = service.Status;
            Log.WriteLine("Service state after restarting '" + serviceName + "': " + state.ToString(), Severity.Information);
        }


        /// <summary>
        /// Checks if a Windows service is installed and running.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        ///     service defined in a windows manifest file.</param>
        /// <returns>running Yes/No</returns>
        public static bool CheckServiceRunning(string serviceName)
        {
            // Check service is existent
            if (!IsServiceInstalled(serviceName, "Check running service"))
                return false;

            try
            {
                ServiceController service = new ServiceController(serviceName);

                if (service.Status == ServiceControllerStatus.Running)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.WriteLine("Excpetion getting the service state of '" + serviceName + "': " +
                    ex.Message, Severity.Warning);

                return false;
            }
        }

        /// <summary>
        /// Checks if a Windows service is installed by looking it up in the SCM
        /// list and checking for the service's registry key as fallback.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        ///     service defined in a windows manifest file.</param>
        /// <returns>Installed Yes/No</returns>
        public static bool IsServiceInstalled(string serviceName, string CallingFunction = "")
        {
            // The ": " separator is added only when a caller name was given, so an empty name
            // leaves the log text unprefixed.
            if (CallingFunction != "")
                CallingFunction += ": ";

            // Get all Services from SCM
            ServiceController[] services = ServiceController.GetServices();

            // Lookup service among installed services
            foreach (ServiceController service in services)
            {
                // Service names are compared case-insensitively.
                if (service.ServiceName.ToLower() == serviceName.ToLower())
                {
                    return true;
                }
            }

            // Try checking the Registry as fallback.
            string regPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + serviceName;
            var Path = (string)Registry.GetValue(regPath, "ImagePath", null);
            // A registry entry without an SCM entry still counts as not installed. The registry
            // check only changes the log text.
            if (Path != null && Path != "")
            {
                Log.WriteLine(CallingFunction + "Service is NOT installed: " + serviceName +
                    " (missing in SCM, but PRESENT in registry)");
                return false;
            }

            // Log service not present if we ended up here.
            Log.WriteLine(CallingFunction + "Service is NOT installed: " + serviceName +
                " (missing in SCM and registry)");
            return false;
        }

        /// <summary>
        /// Helper method to trace the service state.
        /// </summary>
        /// <param name="serviceName">Service name (not display name) of the
        /// service defined in a windows manifest file.</param>
        private static void TraceServiceState(string serviceName)
        {
            // Check service is existent
            if (!IsServiceInstalled(serviceName, "Trace service state"))
                return;

            // This object is constructed after the installed check above, and Status is read fresh
            // from it.
            ServiceController service = new ServiceController(serviceName);

            // get the new state of the service.
            ServiceControllerStatus state = service.Status;
            Log.WriteLine("Service '" + serviceName + "' is currently in state: " + state.ToString(), Severity.Information);
        }
    }
}
