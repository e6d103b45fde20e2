// Example host for the Outlook add-in, not part of the product: it does the part of the VSTO
// runtime (loads ThisApplication), of Outlook (stand-in in stubs/OfficeHost: opens a contact,
// clicks its dial button) and of the CRM program (serves OutboundCallRequestServiceProvider at
// the configured ChannelUri, then looks the contact up and stores a call through the add-in's
// OutlookServiceProvider), and prints what each side received.
// Usage: AddinExample.exe "<full name>" <number>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using _AlnoDor_Microsoft_Outlook_Addin;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using SOLLAVEX.CRM;

namespace AddinExample
{
    public class AddinHost : IRuntimeServiceProvider, IHostItemProvider
    {
        private Application outlook;

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IHostItemProvider) ? this : null;
        }

        public object GetHostObject(Type primaryType, string primaryCookie)
        {
            return outlook;
        }

        /// <summary>Loads the add-in into Outlook the way the VSTO runtime does.</summary>
        public static ThisApplication Load(Application outlook)
        {
            ThisApplication addin = new ThisApplication(new AddinHost { outlook = outlook });
            addin.Initialize();
            addin.FinishInitialization();
            addin.InitializeDataBindings();
            return addin;
        }

        /// <summary>The CRM program's side: takes dial requests at the configured ChannelUri.</summary>
        public static void ServeDialRequests()
        {
            Uri uri = new Uri(OutlookServiceProvider.configurationManager.GetValue("Microsoft Outlook Plug-in", "ChannelUri", ""));
            Hashtable properties = new Hashtable { { "name", "crm" }, { "port", uri.Port }, { "bindTo", uri.Host } };
            ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(OutboundCallRequestServiceProvider), "OutboundCallRequestServiceProvider", WellKnownObjectMode.Singleton);
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: AddinExample.exe \"<full name>\" <number>");
                return 2;
            }
            ManualResetEvent received = new ManualResetEvent(false);
            OutboundCallRequestManager.OnOutboundCallRequest += (destination, lookupContact) =>
            {
                Console.WriteLine("Dial request received through remoting: " + destination);
                received.Set();
            };
            ServeDialRequests();

            Application outlook = new Application();
            ThisApplication addin = Load(outlook);
            ContactItem contact = outlook.CreateItem(OlItemType.olContactItem) as ContactItem;
            contact.FullName = args[0];
            contact.BusinessTelephoneNumber = args[1];
            contact.Save();
            Inspector inspector = outlook.Inspectors.Add(contact);
            CommandBarButton button = inspector.CommandBars["ClickToDial"].Controls[1] as CommandBarButton;
            Console.WriteLine("Clicking \"{0}\" for {1}", button.Caption, contact.FullName);
            button.Execute();

            bool ok = received.WaitOne(10000);
            UseOutlookService(args[1], contact);
            addin.OnShutdown();
            return ok ? 0 : 1;
        }

        /// <summary>The CRM program's side: the add-in's OutlookServiceProvider at its ChannelUri.</summary>
        public static void UseOutlookService(string number, ContactItem contact)
        {
            IOutlookServiceProvider provider = (IOutlookServiceProvider)Activator.GetObject(typeof(IOutlookServiceProvider),
                OutlookServiceProvider.configurationManager.GetValue("Microsoft Outlook Add-in", "ChannelUri", "") + "/OutlookServiceProvider");
            List<ContactFolder> folders = provider.GetContactFolderList();
            Console.WriteLine("Contact folders: {0}", folders.Count);
            Contact exact = provider.GetContactInformation(number, true, folders);
            Console.WriteLine("Found by {0} (exact): {1}, {2}", number, exact.FullName, exact.PhoneNumber);
            string loose = number.StartsWith("+") ? "00" + number.Substring(1) : number;
            Contact found = provider.GetContactInformation(loose, false, folders);
            Console.WriteLine("Found by {0} (loose): {1}, {2}", loose, found.FullName, found.PhoneNumber);
            provider.StoreCallInformation(new CallInformation { PhoneNumber = found.PhoneNumber, Start = DateTime.Now }, folders);
            Console.WriteLine("Notes of {0}:{1}{2}", found.FullName, Environment.NewLine, contact.Body);
        }
    }
}
