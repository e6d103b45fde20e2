/*
 * Runs inside Outlook as an add-in that puts click-to-dial buttons on contact windows and serves
 * an Outlook object to another program over .NET Remoting. Startup opens a TCP channel at the
 * configured ChannelUri, publishes OutlookServiceProvider as a singleton, and hooks the Explorers
 * and Inspectors collections, so each explorer and each contact inspector gets a wrapper that
 * stays listed until its OnClose removes it. For a contact inspector, a temporary toolbar gets one
 * button for each non-empty phone or fax field, and the contact popup menu is handed to
 * OutlookMenuHelper. A button click sends its Tag through a remote
 * OutboundCallRequestServiceProvider proxy, unless an accepted click came less than five seconds
 * earlier; that debounce is static and shared by all buttons. Shutdown is guarded to run once: it
 * releases the hooked collections, closes the channel and sets IsRunning back to False.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using _AlnoDor_Microsoft_Outlook_Addin.Properties;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using SOLLAVEX.CRM;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
	public partial class ThisApplication
	{
        /// <summary>
        /// Type.Missing is the marker for an optional COM argument that is not supplied.
        /// </summary>
        object missing = System.Type.Missing;
        /// <summary>
        /// Holds the Explorers and Inspectors collection objects hooked in startup; shutdown
        /// releases each COM object in it and then clears it.
        /// </summary>
        ArrayList activeGlobalItemList = new ArrayList();
        /// <summary>
        /// One OutlookExplorer per explorer seen, removed again when that wrapper raises OnClose.
        /// </summary>
        List<OutlookExplorer> explorerList = new List<OutlookExplorer>();
        /// <summary>
        /// One OutlookInspector per contact inspector; inspectors for other item types are released
        /// at once and never stored here.
        /// </summary>
        List<OutlookInspector> inspectorList = new List<OutlookInspector>();
        /// <summary>
        /// Set in startup; it stays null if startup throws before the channel is created, and
        /// shutdown checks for that.
        /// </summary>
        TcpChannel channel;
        /// <summary>
        /// Set on the first shutdown pass so a repeated Shutdown event does not release or
        /// unregister anything a second time.
        /// </summary>
        bool isShuttingDown = false;

        /// <summary>
        /// Static, so one flag gates clicks from all buttons in all open contact windows.
        /// </summary>
        private static bool clickToDialDeBounce = false;
        /// <summary>
        /// Keeps the current one-shot timer referenced while it counts down; each accepted click
        /// replaces it with a new timer.
        /// </summary>
        private static System.Threading.Timer deBounceTimer;

        #region VSTO Designer generated code


        /// <summary>
        /// FinishInitialization calls this before OnStartup, so both handlers are attached by then.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisApplication_Startup);
            this.Shutdown += new System.EventHandler(ThisApplication_Shutdown);
        }

        /// <summary>
        /// Hands the host item provider from the runtime callback to the base class and keeps the
        /// callback, which Initialize queries again for the host and data services.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public ThisApplication(Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback) :
            base(((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)))), RuntimeCallback, "Application", null, "ThisApplication")
        {
            this.RuntimeCallback = RuntimeCallback;
        }

        /// <summary>
        /// After fetching both services it registers this instance in Globals, whose setter throws
        /// NotSupportedException once an instance is set, so this can succeed only once per
        /// AppDomain; it ends by opening the BeginInit bracket that InitializeDataBindings closes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void Initialize()
        {
            this.HostItemHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider))));
            this.DataHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider))));
            Globals.ThisApplication = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
            this.BeginInitialization();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void InitializeDataBindings()
        {
            // Data binding is empty here, so this mainly closes the initialization bracket opened
            // at the end of Initialize.
            this.BindToData();
            this.EndInitialization();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public override void OnShutdown()
        {
            base.OnShutdown();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeCachedData()
        {
            // With no data host there is no cache to read, so members keep their initial values.
            if ((this.DataHost == null))
            {
                return;
            }

            // Cached values are copied into this object only when the host reports an initialized
            // cache.
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeData()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void BindToData()
        {
        }

        /// <summary>
        /// StartCaching, StopCaching, IsCached and NeedsFill all call DataHost directly with no
        /// null check, so they need Initialize to have obtained a data host.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void BeginInitialization()
        {
            this.BeginInit();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void EndInitialization()
        {
            this.EndInit();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeControls()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeComponents()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        #endregion

        #region Global Event Handlers
        /// <summary>
        /// Used both for explorers that open later and, from startup, for those already open; the
        /// OnClose subscription is what keeps explorerList from growing.
        /// </summary>
        private void explorers_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            OutlookExplorer outlookExplorer = new OutlookExplorer(explorer);
            explorerList.Add(outlookExplorer);
            outlookExplorer.OnClose += new OutlookExplorer.OnCloseEventHandler(outlookExplorer_OnClose);
        }

        /// <summary>
        /// Runs for every inspector Outlook opens; any exception is logged rather than passed back
        /// to Outlook, so buttons added before the failure stay on the window.
        /// </summary>
        private void inspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector inspector)
        {
            try
            {
                // Only consider contact items
                if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.ContactItem)
                {
                    // The arguments make it a top-docked toolbar rather than a menu bar, and
                    // temporary, so Office does not keep it after the session.
                    CommandBar commandBar = inspector.CommandBars.Add("ClickToDial", Microsoft.Office.Core.MsoBarPosition.msoBarTop, false, true);
                    commandBar.Visible = true;

                    // Initialization
                    ArrayList activeItemList = new ArrayList();
                    Microsoft.Office.Interop.Outlook.ContactItem contact = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.ContactItem;

                    // Do a click to dial menu for each and every phone number
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Business"), contact.BusinessTelephoneNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Home"), contact.HomeTelephoneNumber, Resources.HomePhone, Resources.HomePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Mobile"), contact.MobileTelephoneNumber, Resources.MobilePhone, Resources.MobilePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Other"), contact.OtherTelephoneNumber, Resources.OtherPhone, Resources.OtherPhoneMask);
                    // Assistant, callback, ISDN, primary, telex and the second business and fax
                    // fields reuse the business images; car and pager reuse the mobile images.
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Assistant"), contact.AssistantTelephoneNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Business_2"), contact.Business2TelephoneNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    // Fields with an empty number are skipped, so a contact that holds only a
                    // mobile number ends up with a single button on the bar.
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Business_Fax"), contact.BusinessFaxNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Callback"), contact.CallbackTelephoneNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Car"), contact.CarTelephoneNumber, Resources.MobilePhone, Resources.MobilePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Home_2"), contact.Home2TelephoneNumber, Resources.HomePhone, Resources.HomePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Home_Fax"), contact.HomeFaxNumber, Resources.HomePhone, Resources.HomePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.ISDN"), contact.ISDNNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Other_Fax"), contact.OtherFaxNumber, Resources.OtherPhone, Resources.OtherPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Pager"), contact.PagerNumber, Resources.MobilePhone, Resources.MobilePhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Primary"), contact.PrimaryTelephoneNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);
                    AddClickToDialToInspector(activeItemList, commandBar, SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.Telex"), contact.TelexNumber, Resources.BusinessPhone, Resources.BusinessPhoneMask);

                    // The wrapper gets the inspector, the bar and the list of created controls;
                    // its OnClose handler removes it from inspectorList.
                    OutlookInspector outlookInspector = new OutlookInspector(inspector, commandBar, activeItemList);
                    inspectorList.Add(outlookInspector);
                    outlookInspector.OnClose += new OutlookInspector.OnCloseEventHandler(outlookInspector_OnClose);

                    // Add the right click functionality
                    CommandBar contextMenu = null;
                    try
                    {
                        // Indexing CommandBars by a name that no bar has throws, and the catch
                        // then searches by control id through OutlookMenuHelper.
                        contextMenu = inspector.CommandBars["Menu Bar"];
                    }
                    catch (System.Exception) // For Outlook 2007
                    {
                        contextMenu = OutlookMenuHelper.FindControl(37, inspector.CommandBars);
                    }
                    // Either lookup may yield null; then no context entry is added, but the
                    // toolbar buttons remain.
                    if (contextMenu != null)
                    {
                        CommandBarPopup contextPopupMenu = OutlookMenuHelper.FindControl(30130, contextMenu) as CommandBarPopup; // Contact popup menu
                        if (contextPopupMenu != null)
                        {
                            // OutlookMenuHelper receives the same activeItemList with the popup's
                            // own bar and the contact, and the menu bar itself is then appended to
                            // that list.
                            OutlookMenuHelper.AddClickToDialMenu(activeItemList, contextPopupMenu.CommandBar, contact);
                            activeItemList.Add(contextMenu);
                        }
                    }
                }
                else // Release the inspector unless it is a contact
                {
                    try
                    {
                        // Inspectors for non-contact items are not tracked, so their runtime
                        // wrapper is released straight away; a failed release is only logged.
                        Marshal.ReleaseComObject(inspector);
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.Log("Outlook Add-in.log", "Error releasing inspector COM object for a not contact item: ", ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Outlook Add-in.log", "Error adding inspector: ", ex);
            }
        }

        private void outlookInspector_OnClose(OutlookInspector outlookInspector)
        {
            // List.Remove does nothing if the wrapper is no longer in the list.
            inspectorList.Remove(outlookInspector);
        }

        private void outlookExplorer_OnClose(OutlookExplorer outlookExplorer)
        {
            explorerList.Remove(outlookExplorer);
        }
        #endregion

        #region Common Functionality
        /// <summary>
        /// Adds a dial button for a non-empty number: its Tag is the number and a click dials it.
        /// The picture is set last, so a host that cannot convert it still gets a working button.
        /// </summary>
        public static void AddClickToDialToInspector(ArrayList activeItemList, CommandBar commandBar, string caption, string number, System.Drawing.Bitmap picture, System.Drawing.Bitmap mask)
        {
            // Null and empty numbers both return here, so no button is made for a blank field.
            if (string.IsNullOrEmpty(number))
            {
                return;
            }
            try
            {
                // The fifth argument makes the control temporary; the as-cast gives null if the
                // new control is not a button, and the resulting exception is caught and logged
                // below.
                CommandBarButton clickToDial = commandBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true) as CommandBarButton;
                clickToDial.Style = MsoButtonStyle.msoButtonIconAndCaption;
                clickToDial.Caption = caption;
                clickToDial.TooltipText = number;
                // The Tag carries the number text as stored on the contact, and button_Click
                // passes it on unchanged.
                clickToDial.Tag = number;
                // Every button shares the static button_Click handler and therefore the shared
                // debounce flag.
                clickToDial.Click += new _CommandBarButtonEvents_ClickEventHandler(button_Click);
                clickToDial.Visible = true;
                // The button is listed before its pictures are set, so it is in activeItemList
                // even if the picture conversion throws.
                activeItemList.Add(clickToDial);
                clickToDial.Picture = PictureConverter.ToPicture(picture);
                clickToDial.Mask = PictureConverter.ToPicture(mask);
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Outlook Add-in.log", "Error adding click to dial button: ", ex);
            }
        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; the
        /// private constructor means no instance is ever created.
        /// </summary>
        private sealed class PictureConverter : AxHost
        {
            private PictureConverter() : base(null)
            {
            }

            /// <summary>
            /// Converts a System.Drawing image into the OLE picture interface that
            /// CommandBarButton.Picture and Mask accept.
            /// </summary>
            public static stdole.IPictureDisp ToPicture(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }
        }

        /// <summary>
        /// Adds a disabled, caption-only button with localized text and tooltip; only COMException
        /// is caught here, so any other exception reaches the caller.
        /// </summary>
        public static void AddNoClickToDialToInspector(ArrayList activeItemList, CommandBar commandBar)
        {
            try
            {
                // Uses control id 1 with an empty parameter and makes the button temporary like
                // the dial buttons.
                CommandBarButton NoClickToDial = commandBar.Controls.Add(MsoControlType.msoControlButton, 1, "", Type.Missing, true) as CommandBarButton;
                NoClickToDial.Style = MsoButtonStyle.msoButtonCaption;
                NoClickToDial.Caption = SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.ClickToDial.NoPhones");
                NoClickToDial.TooltipText = SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin", "OutlookAddin.ClickToDial.NoPhonesTooltip");
                NoClickToDial.Visible = true;
                NoClickToDial.Enabled = false;
                activeItemList.Add(NoClickToDial);
            }
            catch (COMException ex)
            {
                LogHelper.Log("Outlook Add-in.log", "Error adding empty click to dial button: ", ex);
            }
        }

        private static void button_Click(CommandBarButton ctrl, ref bool cancel)
        {
            // The flag is set before the remote call, so even a failed call blocks further clicks;
            // the one-shot 5000 ms timer then clears it, e.g. clicks at 0 s and 3 s dial once, and
            // a further click at 6 s dials again.
            if (clickToDialDeBounce == false)
            {
                clickToDialDeBounce = true;
                deBounceTimer = new System.Threading.Timer(new System.Threading.TimerCallback(cancelClickToDialDeBounce), null, 5000, System.Threading.Timeout.Infinite);

                try
                {
                    // Activator.GetObject only builds a proxy for the configured ChannelUri from
                    // the "Microsoft Outlook Plug-in" section with
                    // "/OutboundCallRequestServiceProvider" appended; no connection is made until
                    // the proxy is called on the next line.
                    OutboundCallRequestServiceProvider outboundCallRequestServiceProvider = Activator.GetObject(typeof(OutboundCallRequestServiceProvider), string.Format("{0}/OutboundCallRequestServiceProvider", OutlookServiceProvider.configurationManager.GetValue("Microsoft Outlook Plug-in", "ChannelUri", ""))) as OutboundCallRequestServiceProvider;
                    // Sends the number text held in the button's Tag, with true as the second
                    // argument.
                    outboundCallRequestServiceProvider.NotifyOutboundCallRequest(ctrl.Tag, true);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // A socket failure and a remoting failure get the same message, formatted with
                    // the number that was to be dialed.
                    MessageBox.Show(String.Format(SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.Error.RequestingOutboundCall.NotRunning"), ctrl.Tag), "BRIVOLIA Assistant Microsoft Outlook Addin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (RemotingException)
                {
                    MessageBox.Show(String.Format(SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.Error.RequestingOutboundCall.NotRunning"), ctrl.Tag), "BRIVOLIA Assistant Microsoft Outlook Addin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (System.Exception e)
                {
                    // Any other failure uses the general message, formatted with the number and
                    // the exception's message text.
                    MessageBox.Show(String.Format(SOLLAVEX.CRM.LocalizedResourceManager.GetString("Microsoft Outlook Plugin","OutlookAddin.Error.RequestingOutboundCall.General"), ctrl.Tag, e.Message), "BRIVOLIA Assistant Microsoft Outlook Addin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        static private void cancelClickToDialDeBounce(Object obj)
        {
            // Runs on a thread-pool thread when the timer fires and reopens the click gate for all
            // buttons.
            clickToDialDeBounce = false;
        }

        /// <summary>
        /// Serves OutlookServiceProvider on a TCP channel at the add-in's configured ChannelUri,
        /// follows new explorers and contact inspectors, and marks the add-in as running.
        /// </summary>
        private void ThisApplication_Startup(object sender, EventArgs e)
        {
            try
            {
                // The ChannelUri here comes from the "Microsoft Outlook Add-in" section; a value
                // that does not parse as a Uri throws, and the catch then skips every later step,
                // so no windows get hooked and IsRunning is not set.
                Uri channelUri = new Uri(OutlookServiceProvider.configurationManager.GetValue("Microsoft Outlook Add-in", "ChannelUri", ""));
                Hashtable properties = new Hashtable();
                // Only the URI's port and host are used, e.g. a ChannelUri with port 8085 makes
                // the channel listen on port 8085, bound to that URI's host.
                properties["port"] = channelUri.Port;
                properties["bindTo"] = channelUri.Host;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Folder lists come back from the CRM program as references to their objects.
                serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
                // The client side uses a default binary formatter, while the server side uses the
                // provider configured above.
                channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
                ChannelServices.RegisterChannel(channel, false);
                // Singleton mode means one OutlookServiceProvider instance answers all remote
                // calls made to the object URI "OutlookServiceProvider".
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(OutlookServiceProvider), "OutlookServiceProvider", WellKnownObjectMode.Singleton);

                // The collections are kept so their events keep firing.
                Explorers explorers = this.Explorers;
                explorers.NewExplorer += new ExplorersEvents_NewExplorerEventHandler(explorers_NewExplorer);
                activeGlobalItemList.Add(explorers);
                Inspectors inspectors = this.Inspectors;
                inspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(inspectors_NewInspector);
                activeGlobalItemList.Add(inspectors);
                // Explorers that were open before the handler was attached raise no NewExplorer
                // event, so each one is wrapped here instead.
                foreach (Explorer explorer in explorers)
                {
                    explorers_NewExplorer(explorer);
                }

                // Reached only when every step above succeeded.
                OutlookServiceProvider.configurationManager.SetValue("Microsoft Outlook Add-in", "IsRunning", "True");
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Outlook Add-in.log", "Error starting up: ", ex);
            }
        }

        private void ThisApplication_Shutdown(object sender, EventArgs e)
        {
            try
            {
                // Everything below runs at most once, even if Shutdown is raised again.
                if (isShuttingDown == false)
                {
                    isShuttingDown = true;
                    foreach (object item in activeGlobalItemList)
                    {
                        // Only COM objects are released, and errors are swallowed so one failed
                        // release does not stop the others.
                        if (Marshal.IsComObject(item))
                        {
                            try
                            {
                                Marshal.ReleaseComObject(item);
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                    activeGlobalItemList.Clear();

                    // Ensure to unexport and unregister the remoting channel
                    if (channel != null)
                    {
                        // Listening stops before the channel is removed from ChannelServices.
                        channel.StopListening(null);
                        ChannelServices.UnregisterChannel(channel);
                    }

                    // Runs whether or not a channel was ever opened.
                    OutlookServiceProvider.configurationManager.SetValue("Microsoft Outlook Add-in", "IsRunning", "False");

                    System.GC.Collect();
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Outlook Add-in.log", "Error shutting down: ", ex);
            }
        }
        #endregion

	}
}
