using System;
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
    }
}
