// Stand-in for the SIA engine API (Siemens Installer Assistant, the host that loads the add-on;
// the maker's product, not to be had here): only the types and members that the add-on uses.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Siemens.Automation.Setup.Sia.Engine.BundleConfig;
using Siemens.Automation.Setup.Sia.Engine.Environ;
using Siemens.Automation.Setup.Sia.Engine.Prod;
using Siemens.Automation.Setup.Sia.Engine.Prop;

namespace Siemens.Automation.Setup.Core
{
    public class CVersion
    {
        readonly String version;

        public CVersion(String version) { this.version = version; }

        public override String ToString() { return version; }
    }
}

namespace Siemens.Automation.Setup.Sia.Engine
{
    /// <summary>
    /// Base class of the add-on; the add-on calls none of its members.
    /// </summary>
    public class MessageSender { }

    public enum InstallerAction { None }

    public enum InstallerError { Success, AbortDialog }

    public class InstallerResult
    {
        public InstallerResult(InstallerAction action, InstallerError error)
        {
            Action = action;
            Error = error;
        }

        public InstallerAction Action { get; private set; }
        public InstallerError Error { get; private set; }

        public override String ToString() { return Action + " " + Error; }
    }

    /// <summary>
    /// The state of the running setup; the host fills it before it notifies the add-ons.
    /// </summary>
    public class Installer
    {
        public static int SetupLanguageId = 1033;
        public static String InstallDir = "";
        public static List<String> CommandLine = new List<String>();
        public static Dictionary<String, BundleProperty> BundleProperties = new Dictionary<String, BundleProperty>();
        public static ProductEnvironment ProductEnvironment = new ProductEnvironment();
        public static SiaEnvironment SiaEnvironment = new SiaEnvironment();
    }
}

namespace Siemens.Automation.Setup.Sia.Engine.AddOn
{
    public enum AddOnNotificationContext { Start, End }

    /// <summary>
    /// Implemented by the add-on class that SIA creates and notifies at every step of the setup.
    /// </summary>
    public interface ISiaAddOn
    {
        InstallerResult ProcessNotification(Installer installer, InstallerAction step, AddOnNotificationContext context, Object data);
        String GetAddOnName();
        String GetAddOnAuthor();
        Siemens.Automation.Setup.Core.CVersion GetAddOnVersion();
        Siemens.Automation.Setup.Core.CVersion GetMinimalRequiredSiaVersion();
        InstallerResult InitializeAddOn(Installer installer);
        String GetBundleProductCode();
    }
}

namespace Siemens.Automation.Setup.Sia.Engine.BundleConfig
{
    public class BundleProperty
    {
        public BundleProperty(String name, String value)
        {
            Name = name;
            Value = value;
        }

        public String Name { get; private set; }
        public String Value { get; private set; }
    }
}

namespace Siemens.Automation.Setup.Sia.Engine.Prop
{
    public enum SelectionAction { NoAction, Install, AddLocal, Reinstall, Uninstall }

    public enum InstallState { Absent, Local }
}

namespace Siemens.Automation.Setup.Sia.Engine.Prod
{
    public class Product
    {
        [XmlAttribute] public String ProductCode = "";
        [XmlAttribute] public String Name = "";
        [XmlElement("Feature")] public List<Feature> Features = new List<Feature>();
    }

    public class Feature
    {
        [XmlAttribute] public String Name = "";
        [XmlAttribute] public SelectionAction Action;
        [XmlAttribute] public InstallState InstallState;
    }
}

namespace Siemens.Automation.Setup.Sia.Engine.Environ
{
    public class ProductEnvironment
    {
        public enum InstallMode { Install, Modify, UnInstall }

        public InstallMode InstallationMode;
        public List<Product> Products = new List<Product>();
    }

    public class SiaEnvironment
    {
        public String BundleRelease = "";
    }
}
