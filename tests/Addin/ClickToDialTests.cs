/*
 * Exercises the click-to-dial add-in inside an Outlook application object. The static constructor
 * subscribes to outbound call requests, starts serving dial requests and loads the add-in once for
 * the whole class. Each test then creates and saves a contact, opens it in an inspector and reads
 * the "ClickToDial" command bar. Dial requests that reach the CRM side are appended to a shared
 * list that tests wait on with Monitor. The last test reaches the service provider through .NET
 * Remoting at the configured channel URI to look up contacts by number and store call notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using _AlnoDor_Microsoft_Outlook_Addin;
using AddinExample;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SOLLAVEX.CRM;
using Xunit;

namespace sollavex.tests.Addin
{
    // The add-in loads once per process (Globals.ThisApplication is set once), into the stand-in
    // Outlook, beside the CRM side that takes dial requests on loopback (shipped settings).
    public class ClickToDialTests
    {
        static readonly Application outlook = new Application();
        /// <summary>
        /// Shared by all tests and the request handler. Every access holds its lock, and each Add
        /// pulses waiters, so a test blocked in Monitor.Wait wakes as soon as a number arrives.
        /// </summary>
        static readonly List<string> dialled = new List<string>();

        static ClickToDialTests()
        {
            // The handler is attached before dial requests are served and before the add-in loads,
            // so it is already in place when the first request can come in.
            OutboundCallRequestManager.OnOutboundCallRequest += (destination, lookupContact) =>
            {
                lock (dialled)
                {
                    dialled.Add(destination);
                    Monitor.PulseAll(dialled);
                }
            };
            AddinHost.ServeDialRequests();
            AddinHost.Load(outlook);
        }

        static ContactItem NewContact(string name, string business, string mobile)
        {
            ContactItem contact = (ContactItem)outlook.CreateItem(OlItemType.olContactItem);
            contact.FullName = name;
            contact.BusinessTelephoneNumber = business;
            contact.MobileTelephoneNumber = mobile;
            contact.Save();
            return contact;
        }

        static List<CommandBarControl> Open(ContactItem contact)
        {
            return outlook.Inspectors.Add(contact).CommandBars["ClickToDial"].Controls.Cast<CommandBarControl>().ToList();
        }

        [Fact]
        public void ContactGetsADialButtonPerNumberOrTheNoPhonesButton()
        {
            List<CommandBarControl> buttons = Open(NewContact("Ann Smith", "555 123", "0170 999"));
            Assert.Equal(new[] { "555 123", "0170 999" }, buttons.Select(button => button.Tag));
            Assert.All(buttons, button => Assert.True(button.Enabled));

            // An empty business number and a null mobile number both count as no number. The bar
            // then holds a single disabled caption control instead of dial buttons.
            CommandBarControl none = Assert.Single(Open(NewContact("Bob Jones", "", null)));
            Assert.False(none.Enabled);
            Assert.Equal("No phone numbers", none.Caption);
        }

        [Fact]
        public void ClickSendsTheNumberOverRemotingAndASecondClickWithinFiveSecondsIsIgnored()
        {
            CommandBarButton button = (CommandBarButton)Open(NewContact("Cy Young", "777 42", null))[0];
            button.Execute();
            button.Execute();
            lock (dialled)
            {
                // If the number is not already recorded, this waits up to 10 s for a pulse. The
                // extra one-second wait gives a second request time to arrive before the test
                // checks that exactly one was recorded.
                Assert.True(dialled.Contains("777 42") || Monitor.Wait(dialled, 10000));
                Monitor.Wait(dialled, 1000);
                Assert.Equal(new[] { "777 42" }, dialled);
            }
        }

        [Fact]
        public void ServiceProviderFindsTheContactByNumberAndStoresTheCall()
        {
            ContactItem contact = NewContact("Dee Lee", "+1 (555) 010-2233", null);
            IOutlookServiceProvider provider = (IOutlookServiceProvider)Activator.GetObject(typeof(IOutlookServiceProvider),
                OutlookServiceProvider.configurationManager.GetValue("Microsoft Outlook Add-in", "ChannelUri", "") + "/OutlookServiceProvider");

            Assert.Equal("Dee Lee", provider.GetContactInformation("+1 (555) 010-2233", true, provider.GetContactFolderList()).FullName);
            // With false and no folder list, the form with a 001 prefix still matches the stored
            // "+1 (555) ..." number. With true, the bare digits "5550102233" match nothing and
            // give null.
            Contact found = provider.GetContactInformation("001 555 0102233", false, null);
            Assert.Equal(new[] { "Dee Lee", "+1 (555) 010-2233" }, new[] { found.FullName, found.PhoneNumber });
            Assert.Null(provider.GetContactInformation("5550102233", true, null));

            // Even with digits only, the call is stored on the contact. Its body gains a line with
            // direction, number and duration as hh:mm:ss, so 42 seconds appears as 00:00:42.
            provider.StoreCallInformation(new CallInformation { PhoneNumber = "5550102233", Incoming = true, Start = DateTime.Now, Duration = TimeSpan.FromSeconds(42) }, null);
            Assert.Contains("Incoming call 5550102233, 00:00:42", contact.Body);
        }
    }
}
