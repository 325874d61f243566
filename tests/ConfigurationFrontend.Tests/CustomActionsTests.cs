using System;
using Microsoft.Win32;
using Xunit;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend.Tests
{
    public class CustomActionsTests : SetupFixture
    {
        [Fact]
        public void StoppedServiceIsStartedRestartedAndStopped()
        {
            Registry.SetValue(Services + "WCCILScsService", "Status", "Stopped");

            ServiceManagement.StartService("WCCILScsService", 5000);
            Assert.True(ServiceManagement.CheckServiceRunning("WCCILScsService"));
            ServiceManagement.RestartService("WCCILScsService", 5000);
            Assert.True(ServiceManagement.CheckServiceRunning("WCCILScsService"));
            ServiceManagement.StopService("WCCILScsService", 5000);
            Assert.False(ServiceManagement.CheckServiceRunning("WCCILScsService"));
        }

        [Fact]
        public void MissingServicesAreNotInstalledAndNothingThrows()
        {
            Log.InitLog("tests");
            Registry.SetValue(Services + "ImagePathOnly", "ImagePath", "\"C:\\Program Files\\Siemens\\ImagePathOnly.exe\"");

            foreach (String name in new[] { "Missing", "ImagePathOnly" })
            {
                Assert.False(ServiceManagement.IsServiceInstalled(name));
                ServiceManagement.StartService(name, 1000);
                ServiceManagement.RestartService(name, 1000);
                ServiceManagement.StopService(name, 1000);
                Assert.False(ServiceManagement.CheckServiceRunning(name));
            }
            Assert.Contains("Service is NOT installed: Missing (missing in SCM and registry)", ReadLog());
            Assert.Contains("Service is NOT installed: ImagePathOnly (missing in SCM, but PRESENT in registry)", ReadLog());
        }
    }
}
