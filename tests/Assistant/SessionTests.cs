/*
 * Runs the real main window on the test thread against a local phone system and pumps its messages
 * until the list view shows the expected state. Row 0 of the view holds the connection status, row
 * 1 the extensions and row 2 the calls. Expected texts come from the UI resources, so they follow
 * the shipped language. Each test starts its own server, and Dispose closes the form, the server
 * and the temporary folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;
using Xunit;

namespace sollavex.tests.Assistant
{
	// The main window in this process with the shipped Data (the default profile: extension 100 on
	// 127.0.0.1) and the phone-system stand-in on the port the assistant logs into (9030).
	[Collection("Assistant main window")]
	public class SessionTests : IDisposable
	{
		readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		PhoneSystem.PhoneSystem m_ps;
		MainForm m_form;

		public SessionTests()
		{
			sollavex.tests.Library.SipSessionTests.SetUpLibrary();
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			if (m_form != null)
			{
				// AppExiting is set before Close.
				m_form.AppExiting = true;
				m_form.Close();
			}
			// Every test calls StartServer first, so m_ps is set by the time Dispose runs.
			m_ps.Dispose();
			Directory.Delete(m_dir, true);
		}

		// The shipped stand-in settings, or its port with extension 100's PIN changed.
		void StartServer(string spin = null)
		{
			string ssettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneSystem.ini");
			if (spin != null)
			{
				// A one-line directory with extension 100 carrying the given PIN.
				File.WriteAllText(Path.Combine(m_dir, "data.txt"), "ext;100;Anna Berg;" + spin + ";Available\n");
				// The assignment inside the call swaps the shipped settings path for this new
				// file, which keeps port 9030.
				File.WriteAllText(ssettings = Path.Combine(m_dir, "settings.ini"), "Port=9030\nData=data.txt\n");
			}
			m_ps = new PhoneSystem.PhoneSystem(ssettings) { MaxGracePeriod = 1 };
			m_ps.Start();
		}

		// The program starts the tray before the main window; the tray icon starts out normal.
		internal static MainForm NewMainForm()
		{
			if (TrayForm.Root == null)
				new TrayForm();
			// Resetting the icon gives TrayShows a known starting point, since the tray may be
			// left over from an earlier test.
			TrayForm.Root.SetIconNormal();
			return new MainForm();
		}

		internal static bool TrayShows(string sicon)
		{
			// The named icon field and the shown icon are compared by reference, so this checks
			// which of the tray's own icons is set.
			return ConfigurationTests.Field<Icon>(TrayForm.Root, sicon) == ConfigurationTests.Field<NotifyIcon>(TrayForm.Root, "m_trayIcon").Icon;
		}

		void ShowMainForm()
		{
			m_form = NewMainForm();
			m_form.Show();
		}

		ALVItemContainer View
		{
			// The primary session's first child control is the list view whose items the tests
			// read.
			get { return ((AdvancedListView)m_form._primarySess.Controls[0]).Items; }
		}

		static string Res(string skey)
		{
			return IniFolder.UIRes["SessionUserCtrl"][skey].Value;
		}

		internal static bool Pump(Func<bool> cond, int itimeoutms = 20000)
		{
			// The default 20000 ms gives 400 rounds of 50 ms. DoEvents lets the form on this
			// thread handle its messages between checks.
			for (int i = 0; i < itimeoutms / 50 && !cond(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			// The condition is checked once more, so a state reached in the last round still
			// counts.
			return cond();
		}

		[Fact]
		public void DefaultProfileLogsInAndShowsExtensionsAndCall()
		{
			StartServer();
			ShowMainForm();

			// Five sub-items under row 1 means the extension list from the server has arrived.
			Assert.True(Pump(() => (string)View[0]["text"] == Res("stConnected") && View[1].SubItems.Count == 5));
			ALVItem ext100 = View[1].SubItems[0];
			Assert.Equal("100  Anna Berg", ext100["text"]);
			Assert.Equal(Res("ProfAvailable"), ext100["st"]);
			Assert.Equal("roundcube_green.png", ext100.Images("text").Tag);
			Assert.Equal(Res("NotRegistered"), View[1].SubItems[1]["st"]);

			// Input feeds console commands to the server: an outside number rings extension 100,
			// and the call is then answered.
			m_ps.Input("ring 0301234567 100");
			Assert.True(Pump(() => View[2].SubItems.Count == 1));
			m_ps.Input("answer 1");
			ALVItem call = View[2].SubItems[0];
			Assert.True(Pump(() => (string)call["st"] == Res("OnACall")));
			Assert.Equal("100 <- 0301234567", call["text"]);
			Assert.Equal(Res("OnACall"), ext100["st"]);
			// The duration ticking to 00:00:01 shows the call timer runs after the answer.
			Assert.True(Pump(() => (string)call["dur"] == "00:00:01"));
		}

		[Fact]
		public void WrongPinShowsRefusedAndIsNotRetried()
		{
			StartServer("4321");
			ShowMainForm();

			Assert.True(Pump(() => (string)View[0]["text"] == Res("stRefused")));
			Assert.True(TrayShows("m_icon_error"));
			// Pump must return false, so the status stays refused for the whole 3 seconds and no
			// new login is tried.
			Assert.False(Pump(() => (string)View[0]["text"] != Res("stRefused"), 3000));
		}

		[Fact]
		public void LostServerIsSeenAsDisconnectedAndLoggedInAgain()
		{
			StartServer();
			ShowMainForm();
			Assert.True(Pump(() => View[1].SubItems.Count == 5));
			// Short session timeout and keep-alive values make the lost server noticed within
			// seconds.
			SIPCommander<SIPClientSession>.Inst.SessionTimeout = 2;
			SIPCommander<SIPClientSession>.Inst.KeepAliveInterval = 1;

			m_ps.m_transport.Close();

			Assert.True(Pump(() => (string)View[0]["text"] == Res("stDisconnected")));
			Assert.Equal(0, View[1].SubItems.Count);
			Assert.True(TrayShows("m_icon_error"));
			m_ps.Dispose();
			// The server comes back on the same port, and the client has to log in again by
			// itself.
			StartServer();
			Assert.True(Pump(() => (string)View[0]["text"] == Res("stConnected") && View[1].SubItems.Count == 5));
			Assert.True(TrayShows("m_icon_normal"));
		}
	}
}
