/*
 * Exercises the service helpers against the registry-backed service controller and the XML
 * attribute helper. Each test starts from a registry that the fixture has emptied. Service state
 * lives in the Status value under Services. A name with no such key, or with a key lacking Status,
 * must neither throw nor count as installed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend.Tests
{
    public class CustomActionsTests : SetupFixture
    {
        [Fact]
        public void StoppedServiceIsStartedRestartedAndStopped()
        {
            // Writing Status makes the key a service that the controller knows, in the Stopped
            // state.
            Registry.SetValue(Services + "WCCILScsService", "Status", "Stopped");

            ServiceManagement.StartService("WCCILScsService", 5000);
            Assert.True(ServiceManagement.CheckServiceRunning("WCCILScsService"));
            ServiceManagement.RestartService("WCCILScsService", 5000);
            Assert.True(ServiceManagement.CheckServiceRunning("WCCILScsService"));

            // The stop kills the image process: quoted path, a blank in a folder name, arguments
            Registry.SetValue(Services + "WCCILScsService", "ImagePath", "\"C:/Program Files/Siemens/Trace Logger/HangingService.exe\" -service");
            // The copied sleep runs as a process named HangingService, the ImagePath's file name
            // without ".exe". It would sleep for 60 seconds, so WaitForExit(5000) returns true
            // only if StopService ended it.
            String image = Path.Combine(NewFolder(), "HangingService");
            File.Copy("/bin/sleep", image);
            Process hanging = Process.Start(image, "60");
            ServiceManagement.StopService("WCCILScsService", 5000);
            Assert.False(ServiceManagement.CheckServiceRunning("WCCILScsService"));
            Assert.True(hanging.WaitForExit(5000));
        }

        [Fact]
        public void MissingServicesAreNotInstalledAndNothingThrows()
        {
            // The log must be open so that the not-installed messages reach the file that ReadLog
            // reads.
            Log.InitLog("tests");
            // This key has no Status, so constructing a controller for it throws
            // InvalidOperationException. The loop checks that every helper absorbs that exception.
            Registry.SetValue(Services + "ImagePathOnly", "ImagePath", "\"C:\\Program Files\\Siemens\\ImagePathOnly.exe\"");

            foreach (String name in new[] { "Missing", "ImagePathOnly" })
            {
                Assert.False(ServiceManagement.IsServiceInstalled(name));
                ServiceManagement.StartService(name, 1000);
                ServiceManagement.RestartService(name, 1000);
                ServiceManagement.StopService(name, 1000);
                Assert.False(ServiceManagement.CheckServiceRunning(name));
            }
            // The log distinguishes the two cases by whether a registry key exists at all.
            Assert.Contains("Service is NOT installed: Missing (missing in SCM and registry)", ReadLog());
            Assert.Contains("Service is NOT installed: ImagePathOnly (missing in SCM, but PRESENT in registry)", ReadLog());
        }

        [Fact]
        public void XmlAttributeIsSetAndRead()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Configuration><Runtime Port=\"80\" /></Configuration>");

            // Returns true both when an existing attribute changes and when a new one is added.
            Assert.True(XMLHelper.SetAttribute(doc, "/Configuration/Runtime", "Port", "443"));
            Assert.True(XMLHelper.SetAttribute(doc, "/Configuration/Runtime", "Edition", "PH"));
            Assert.Equal("443", XMLHelper.GetAttribute(doc, "/Configuration/Runtime", "Port"));
            Assert.Equal("PH", XMLHelper.GetAttribute(doc, "/Configuration/Runtime", "Edition"));

            // An XPath that matches nothing makes SetAttribute return false and GetAttribute
            // return "", not null.
            Assert.False(XMLHelper.SetAttribute(doc, "/Configuration/Missing", "Port", "443"));
            Assert.Equal("", XMLHelper.GetAttribute(doc, "/Configuration/Missing", "Port"));
        }
    }
}
