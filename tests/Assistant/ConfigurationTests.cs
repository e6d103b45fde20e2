/*
 * Tests the configuration and connections dialogs and provisioning download against the shipped
 * data, reaching private controls, fields and handlers by reflection. Each test takes config.ini's
 * bytes at construction and writes them back in Dispose, which also closes the main window, stops
 * any phone system and deletes the temp directory. WithModal drives dialogs that block the test
 * thread: a WinForms timer ticks inside the dialog's message loop and hands each new modal form to
 * a callback. That callback may nest another WithModal for a dialog it opens. Saved rereads
 * config.ini from disk, so assertions check what was written rather than in-memory state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.data;
using sollavex.sip;
using Xunit;

namespace sollavex.tests.Assistant
{
	// The configuration and connections dialogs and provisioning on the shipped Data, whose
	// config.ini is put back after each test. Modal dialogs and message boxes are handled by a
	// WinForms timer that runs inside their message loop.
	[Collection("Assistant main window")]
	public class ConfigurationTests : IDisposable
	{
		/// <summary>
		/// Read in the constructor, so it runs before every test, because xUnit makes one instance
		/// per test.
		/// </summary>
		readonly byte[] m_config = File.ReadAllBytes(IniFolder.Config.FullPath);
		/// <summary>
		/// A unique temp directory used only by the connection test; Dispose removes it if it was
		/// created.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		MainForm m_form;
		PhoneSystem.PhoneSystem m_ps;

		public ConfigurationTests()
		{
			sollavex.tests.Library.SipSessionTests.SetUpLibrary();
		}

		public void Dispose()
		{
			if (m_form != null)
			{
				m_form.AppExiting = true;
				m_form.Close();
			}
			if (m_ps != null)
				m_ps.Dispose();
			if (Directory.Exists(m_dir))
				Directory.Delete(m_dir, true);
			File.WriteAllBytes(IniFolder.Config.FullPath, m_config);
		}

		internal static T Field<T>(object obj, string sname)
		{
			// Only non-public instance fields declared on the object's runtime type are found. An
			// unknown name gives a null FieldInfo and ends in a NullReferenceException.
			return (T)obj.GetType().GetField(sname, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		internal static void Call(object obj, string sname, params object[] args)
		{
			// Public or non-public instance methods; args must match the handler's parameters,
			// such as sender and EventArgs.
			obj.GetType().GetMethod(sname, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(obj, args);
		}

		// Runs the action; each modal form that opens meanwhile is handed once to onmodal. A modal
		// form still open after a minute (a message box that onmodal passed over, say) is closed,
		// and the test fails instead of waiting for ever.
		internal static void WithModal(Action<Form> onmodal, Action run)
		{
			// Tracks forms already handed over, because t ticks every 100 ms while a dialog stays
			// open and each form must be passed to onmodal only once.
			HashSet<Form> seen = new HashSet<Form>();
			DateTime end = DateTime.Now.AddMinutes(1);
			// Both are WinForms timers, so their ticks run on the UI thread in whichever message
			// loop is pumping, including the loop of a modal dialog opened by run.
			using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 }, closer = new System.Windows.Forms.Timer { Interval = 1000 })
			{
				t.Tick += delegate
				{
					// The open forms are copied first because onmodal may close or open forms,
					// which would change the collection mid-enumeration.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						if (f.Modal && seen.Add(f))
							onmodal(f);
				};
				// A timer of its own: t does not tick again while onmodal waits in a dialog.
				closer.Tick += delegate
				{
					if (DateTime.Now > end)
						foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
							if (f.Modal)
								f.Close();
				};
				t.Start();
				closer.Start();
				run();
			}
			// Fails whenever run outlasted the minute, whether or not the closer had to shut a
			// dialog.
			Assert.True(DateTime.Now < end, "A dialog was left open.");
		}

		static IniFolder Saved
		{
			// A new IniFolder is built from the file each time, so every read reflects what was
			// saved on disk.
			get { return new IniFolder(IniFolder.Config.FullPath); }
		}

		static int FreePort()
		{
			// Binding to port 0 lets the system pick an unused UDP port. The socket is closed on
			// return, leaving just the number.
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		}

		MainForm ShowMainForm()
		{
			m_form = SessionTests.NewMainForm();
			m_form.Show();
			return m_form;
		}

		[Fact]
		public void ConfigurationFromMainWindowIsSavedAndApplied()
		{
			MainForm mf = ShowMainForm();
			string sport = FreePort().ToString();
			WithModal(f =>
			{
				Field<CheckBox>(f, "m_chkAlwaysOnTop").Checked = true;
				Field<TextBox>(f, "m_txtClientPort").Text = sport;
				Field<RadioButton>(f, "m_radMakeCallURL").Checked = true;
				Field<TextBox>(f, "m_txtMakeCallURL").Text = "http://127.0.0.1/dial?n=%s";
				// The surrounding spaces are trimmed, so DefOrbit is saved as 7.
				Field<TextBox>(f, "m_DefParkTextBox").Text = " 7 ";
				Call(f, "m_btnOK_Click", f, EventArgs.Empty);
			}, () => mf.btnConfig(null, null));

			Assert.True(mf.TopMost);
			IniFolder ini = Saved;
			Assert.Equal(1, ini["View"]["AlwaysOnTop"].Int32);
			Assert.Equal(sport, ini["Listener"]["Port"].Value);
			Assert.Equal("URL", ini["Dialing"]["Mode"].Value);
			Assert.Equal("http://127.0.0.1/dial?n=%s", ini["Dialing"]["MakeCallURL"].Value);
			Assert.Equal(7, ini["Advanced"]["DefOrbit"].Int32);
			// WindowBG2 is never touched in the dialog, yet saving writes it as "0,0,0".
			Assert.Equal("0,0,0", ini["ColorMap3"]["WindowBG2"].Value);
		}

		[Fact]
		public void ConfigurationOkRefusesBadPortEmptyUrlAndOrbitTen()
		{
			using (ConfigurationForm cf = new ConfigurationForm())
			{
				cf.Show();
				int iboxes = 0;
				// Each ok() press expects exactly one message box, which is closed at once, so
				// iboxes rises by one per press.
				Action ok = () => WithModal(f => { iboxes++; f.Close(); }, () => Call(cf, "m_btnOK_Click", cf, EventArgs.Empty));
				TabControl tabs = Field<TabControl>(cf, "m_tabControl");

				// 70000 is above the highest port number, 65535, so it is refused and the Advanced
				// tab is brought forward.
				Field<TextBox>(cf, "m_txtClientPort").Text = "70000";
				ok();
				Assert.Equal(1, iboxes);
				Assert.Same(Field<TabPage>(cf, "m_tabAdvanced"), tabs.SelectedTab);

				Field<TextBox>(cf, "m_txtClientPort").Text = "5070";
				Field<RadioButton>(cf, "m_radMakeCallURL").Checked = true;
				// A whitespace-only URL in URL dialing mode is refused, and the Dialing tab is
				// shown.
				Field<TextBox>(cf, "m_txtMakeCallURL").Text = "  ";
				ok();
				Assert.Equal(2, iboxes);
				Assert.Same(Field<TabPage>(cf, "m_tabDialing"), tabs.SelectedTab);

				Field<TextBox>(cf, "m_txtMakeCallURL").Text = "http://127.0.0.1/dial";
				// Orbit 10 is refused and the Advanced tab is shown again. After three refusals
				// nothing has been saved, so the file still holds an empty port and PBX mode.
				Field<TextBox>(cf, "m_DefParkTextBox").Text = "10";
				ok();
				Assert.Equal(3, iboxes);
				Assert.Same(Field<TabPage>(cf, "m_tabAdvanced"), tabs.SelectedTab);

				Assert.NotEqual(DialogResult.OK, cf.DialogResult);
				IniFolder ini = Saved;
				Assert.Equal(string.Empty, ini["Listener"]["Port"].Value);
				Assert.Equal("PBX", ini["Dialing"]["Mode"].Value);
			}
		}

		[Fact]
		public void ConnectionAddedThroughEditorLogsInWithItsPin()
		{
			Directory.CreateDirectory(m_dir);
			// Two extensions with their PINs and states, served on port 9030.
			File.WriteAllText(Path.Combine(m_dir, "data.txt"), "ext;100;Anna Berg;1234;Available\next;101;Boris Klein;2345;Away\n");
			File.WriteAllText(Path.Combine(m_dir, "settings.ini"), "Port=9030\nData=data.txt\n");
			m_ps = new PhoneSystem.PhoneSystem(Path.Combine(m_dir, "settings.ini")) { MaxGracePeriod = 1 };
			m_ps.Start();
			MainForm mf = ShowMainForm();
			string sname = null;

			// The outer handler ignores modal forms other than ConnectionsForm. Inside it, a
			// nested WithModal handles the editor opened by the Add button; OK on the connections
			// dialog then saves.
			WithModal(f =>
			{
				if (!(f is ConnectionsForm))
					return;
				WithModal(ed =>
				{
					if (!(ed is EditConnectionForm))
						return;
					Dictionary<string, Control> boxes = Field<Dictionary<string, Control>>(ed, "m_boxes");
					sname = boxes["Name"].Text;
					boxes["Name"].Text = "Office";
					boxes["AuthExtension"].Text = "101";
					boxes["AuthPIN"].Text = "2345";
					boxes["ServerHost"].Text = "127.0.0.1";
					Call(ed, "m_btnOK_Click", ed, EventArgs.Empty);
				}, () => Call(f, "AddButton_Click", f, EventArgs.Empty));
				Call(f, "m_btnOK_Click", f, EventArgs.Empty);
			}, () => Call(mf, "btnConnections", mf, EventArgs.Empty));

			// The editor proposes a numbered name for the new connection, and the saved profile
			// goes to section CfgProfile_P002.
			Assert.Equal("New Connection 2", sname);
			IniSection prof = Saved["CfgProfile_P002"];
			Assert.Equal("Office", prof["Name"].Value);
			Assert.Equal(1, prof["Enabled"].Int32);
			// The PIN is not saved as plain text.
			Assert.NotEqual("2345", prof["AuthPIN"].Value);
			OPExtension ext101 = (OPExtension)m_ps.DNs.First(dn => dn.Number == "101");
			// Extension 101 registering at the phone system shows the new connection logged in
			// with the entered PIN.
			Assert.True(SessionTests.Pump(() => ext101.Registered));
		}

		static Type ProvisioningType
		{
			// The Provisioning type is looked up by name in the main assembly and used only
			// through reflection.
			get { return typeof(MainForm).Assembly.GetType("sollavex.assistant.client.Provisioning"); }
		}

		// Serves sbody for /prov.xml (404 for anything else) once on a loopback HttpListener, and
		// provisions sprofile from spath there.
		static object Provision(string spath, string sbody, string sprofile)
		{
			TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
			tl.Start();
			// A port picked by binding to port 0 is taken and released, then given to the
			// HttpListener.
			int iport = ((IPEndPoint)tl.LocalEndpoint).Port;
			tl.Stop();
			using (HttpListener http = new HttpListener())
			{
				http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", iport));
				http.Start();
				// Only one BeginGetContext is issued, so only the first request is answered; the
				// body is sent even with a 404 status.
				http.BeginGetContext(ar =>
				{
					HttpListenerContext ctx = http.EndGetContext(ar);
					byte[] data = Encoding.UTF8.GetBytes(sbody);
					ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/prov.xml" ? 200 : 404;
					ctx.Response.ContentLength64 = data.Length;
					ctx.Response.OutputStream.Write(data, 0, data.Length);
					ctx.Response.Close();
				}, null);
				// DownloadProvisioningFile is static and returns an object whose mbRunning field
				// is polled until false; its result field then holds the outcome.
				object prov = ProvisioningType.GetMethod("DownloadProvisioningFile").Invoke(null, new object[] { string.Format("http://127.0.0.1:{0}{1}", iport, spath), sprofile });
				FieldInfo running = ProvisioningType.GetField("mbRunning");
				Assert.True(SessionTests.Pump(() => !(bool)running.GetValue(prov)));
				return prov;
			}
		}

		/// <summary>
		/// A provisioning document with extension, voicemail PIN, local and public PBX addresses,
		/// tunnel settings and the provisioning link.
		/// </summary>
		const string XML = "<tconfig><Extension>102</Extension><VMAILPIN>3456</VMAILPIN><PBXLocalAddr>127.0.0.1:9030</PBXLocalAddr>"
			+ "<PBXPublicAddr>127.0.0.2:9030</PBXPublicAddr><AssPhoneIntegration>0</AssPhoneIntegration><UseTunnel>0</UseTunnel>"
			+ "<TunnelPort>5090</TunnelPort><TunnelPass>secret</TunnelPass><ProvLink>http://127.0.0.1/prov.xml</ProvLink></tconfig>";

		[Fact]
		public void ProvisioningFromLoopbackWritesTheProfile()
		{
			object prov = Provision("/prov.xml", XML, "CfgProfile_P009");

			Assert.Equal("success", ProvisioningType.GetField("result").GetValue(prov));
			IniSection prof = Saved["CfgProfile_P009"];
			Assert.Equal("102", prof["AuthExtension"].Value);
			// AuthPIN is stored RC2-encrypted with the extension as key and decrypts to the
			// VMAILPIN value.
			Assert.Equal("3456", Crypter.RC2Decrypt(prof["AuthPIN"].Value, "102"));
			Assert.Equal("127.0.0.1", prof["ServerHost"].Value);
			Assert.Equal("127.0.0.2", prof["ServerHostExtern"].Value);
			Assert.Equal("secret", prof["TunnelPassword"].Value);
			Assert.Equal("http://127.0.0.1/prov.xml", prof["ProvisioningURL"].Value);
		}

		[Fact]
		public void ProvisioningFileNotFoundLeavesTheProfile()
		{
			object prov = Provision("/missing.xml", XML, "CfgProfile_P009");

			Assert.Equal("errNotFound", ProvisioningType.GetField("result").GetValue(prov));
			// On a 404 the result is errNotFound, and no profile section is written.
			Assert.Null(Saved.Find("CfgProfile_P009"));
		}
	}
}
