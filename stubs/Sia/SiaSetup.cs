// Stand-in for the SIA setup program (the host's part of the Siemens Installer Assistant, not to be
// had here): loads an add-on DLL as SIA does, fills Installer from a bundle description file and
// sends the notifications that the description lists. Nothing more.
// Usage: SiaSetup.exe <add-on DLL> <bundle description XML> [setup switches such as /silent]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Siemens.Automation.Setup.Sia.Engine.AddOn;
using Siemens.Automation.Setup.Sia.Engine.BundleConfig;
using Siemens.Automation.Setup.Sia.Engine.Environ;
using Siemens.Automation.Setup.Sia.Engine.Prod;

namespace Siemens.Automation.Setup.Sia.Engine
{
    /// <summary>
    /// The bundle description: what a real setup reads from the DVD and the user's choices.
    /// Folder is relative to the description file.
    /// </summary>
    public class Bundle
    {
        [XmlAttribute] public String Title = "";
        [XmlAttribute] public String Folder = "";
        [XmlAttribute] public String InstallDir = "";
        [XmlAttribute] public String Release = "";
        [XmlAttribute] public int LanguageId = 1033;
        [XmlAttribute] public ProductEnvironment.InstallMode Mode;
        [XmlElement("Product")] public List<Product> Products = new List<Product>();
        [XmlElement("Notification")] public List<Notification> Notifications = new List<Notification>();
    }

    public class Notification
    {
        [XmlAttribute] public AddOnNotificationContext Context;
        [XmlAttribute] public String Data = "";
    }

    static class SiaSetup
    {
        static int Main(String[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: SiaSetup.exe <add-on DLL> <bundle description XML> [setup switches]");
                return 2;
            }

            Bundle bundle;
            using (Stream file = File.OpenRead(args[1]))
                bundle = (Bundle)new XmlSerializer(typeof(Bundle)).Deserialize(file);
            String folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), bundle.Folder));

            Installer.BundleProperties["BUNDLETITLE"] = new BundleProperty("BUNDLETITLE", bundle.Title);
            Installer.BundleProperties["BUNDLEFOLDER"] = new BundleProperty("BUNDLEFOLDER", folder);
            Installer.InstallDir = bundle.InstallDir;
            Installer.SetupLanguageId = bundle.LanguageId;
            Installer.SiaEnvironment.BundleRelease = bundle.Release;
            Installer.ProductEnvironment.InstallationMode = bundle.Mode;
            Installer.ProductEnvironment.Products.AddRange(bundle.Products);
            Installer.CommandLine.AddRange(args.Skip(2));

            Installer installer = new Installer();
            List<ISiaAddOn> addOns = new List<ISiaAddOn>();
            foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
            {
                if (type.IsAbstract || !typeof(ISiaAddOn).IsAssignableFrom(type))
                    continue;
                ISiaAddOn addOn = (ISiaAddOn)Activator.CreateInstance(type);
                Console.WriteLine(String.Format("Add-on '{0}' by {1}, version {2}, needs SIA {3}", addOn.GetAddOnName(),
                    addOn.GetAddOnAuthor(), addOn.GetAddOnVersion(), addOn.GetMinimalRequiredSiaVersion()));
                Console.WriteLine("InitializeAddOn: " + addOn.InitializeAddOn(installer));
                addOns.Add(addOn);
            }

            foreach (Notification notification in bundle.Notifications)
                foreach (ISiaAddOn addOn in addOns)
                    Console.WriteLine(String.Format("{0} '{1}': {2}", notification.Context, notification.Data,
                        addOn.ProcessNotification(installer, InstallerAction.None, notification.Context, notification.Data)));
            return 0;
        }
    }
}
