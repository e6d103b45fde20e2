/*
 * Checks chat, CRM launching and URL opening in the main window against a phone system started per
 * test from PhoneSystem.ini. The window is shown per test through ShowMainForm, so a test can
 * change settings before it exists. Dispose closes the window if one was opened, stops the phone
 * system, and writes back chat enabled, no blocked extensions and CRM disabled. Phone system
 * events are injected with Input, and the UI is pumped until the expected state appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;
using sollavex.tests.Library;
using Xunit;
using static sollavex.tests.Assistant.SessionTests;

namespace sollavex.tests.Assistant
{
	// Chat, browse to URL and CRM in the main window logged in (extension 100) at the phone-system stand-in with its
	// shipped settings and data (port 9030). The Chat and CRM settings are put back.
	[Collection("Assistant main window")]
	public class ChatCrmTests : IDisposable
	{
		readonly PhoneSystem.PhoneSystem m_ps;
		/// <summary>
		/// Stays null until ShowMainForm runs, which is why Dispose checks it.
		/// </summary>
		MainForm m_form;

		public ChatCrmTests()
		{
			sollavex.tests.Library.SipSessionTests.SetUpLibrary();
			m_ps = new PhoneSystem.PhoneSystem(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneSystem.ini")) { MaxGracePeriod = 1 };
			m_ps.Start();
		}

		public void Dispose()
		{
			if (m_form != null)
			{
				m_form.AppExiting = true;
				m_form.Close();
			}
			m_ps.Dispose();
			IniFolder.Config["Chat"]["Enable"].Int32 = 1;
			IniFolder.Config["Chat"]["BlockExtensions"].Value = "";
			IniFolder.Config["CRM"]["Enabled"].Int32 = 0;
		}

		ALVItemContainer View
		{
			get { return ((AdvancedListView)m_form._primarySess.Controls[0]).Items; }
		}

		void ShowMainForm()
		{
			m_form = SessionTests.NewMainForm();
			m_form.Show();
			Assert.True(Pump(() => View[1].SubItems.Count == 5));
		}

		static ChatForm Chat(string sext)
		{
			// Chat windows are told apart by a title ending in a space and the extension. Gives
			// null when no such window is open.
			return Application.OpenForms.OfType<ChatForm>().FirstOrDefault(f => f.Text.EndsWith(" " + sext));
		}

		[Fact]
		public void ChatFromBlockedExtensionOrWithChatOffIsRefusedAndAnAnswerIsDelivered()
		{
			// Set before the window is created and before any chat arrives.
			IniFolder.Config["Chat"]["BlockExtensions"].Value = "101";
			// A second SIP client logs in as extension 102 at loopback port 9030, so messages sent
			// from 100 can be observed on its session.
			using (SIPCommander<TestClientSession> sip102 = new SIPCommander<TestClientSession>(0) { ListenerIP = IPAddress.Any, MaxGracePeriod = 1 })
			{
				sip102.Start();
				sip102.SetLogin(new LoginParams { _user = "102", _pin = "3456", _event = "test", _useragent = "tests", _client_session_name = "p", _expires = 120, _destip = IPAddress.Loopback, _destport = 9030 });
				ShowMainForm();
				Assert.True(Pump(() => sip102.IsClientConnected("p")));

				m_ps.Input("chat 101 100 blocked");
				m_ps.Input("chat 102 100 hello");
				Assert.True(Pump(() => Chat("102") != null));
				// The message from blocked 101 opens no window, while 102's message opens one and
				// appears as its first line.
				Assert.Null(Chat("101"));
				ListBox lst = (ListBox)Chat("102").Controls["m_lstConversation"];
				Assert.EndsWith("102: hello", (string)lst.Items[0]);

				IniFolder.Config["Chat"]["Enable"].Int32 = 0;
				m_ps.Input("chat 102 100 chat off");
				m_ps.Input("state 102 Away");
				// Waiting for this later state change to show Away in the view gives the earlier
				// chat-off message time to be handled. The count still being 1 then shows it was
				// dropped.
				Assert.True(Pump(() => (string)View[1].SubItems[2]["st"] == IniFolder.UIRes["SessionUserCtrl"]["ProfAway"].Value));
				Assert.Equal(1, lst.Items.Count);

				Control pnl = Chat("102").Controls["m_pnlMessage"];
				pnl.Controls["m_txtMessage"].Text = "hi Clara";
				((Button)pnl.Controls["m_btnSend"]).PerformClick();
				// Sending still works with chat disabled. The sent line gains the delivered
				// marker, and 102's session must receive a custom operation whose "s" is 100 and
				// "m" is the text.
				Assert.True(Pump(() => ((string)lst.Items[1]).EndsWith("100: hi Clara  " + IniFolder.UIRes["ChatForm"]["stDelivered"].Value)));
				TestClientSession sess102 = sip102.Sessions.Cast<TestClientSession>().First();
				// Received is read under its lock because the SIP side fills it while the test
				// polls.
				Assert.True(Pump(() => { lock (sess102.Received) return sess102.Received.OfType<OPCustomOperation>().Any(op => (string)op.GetDataParameter("s") == "100" && (string)op.GetDataParameter("m") == "hi Clara"); }));
			}
		}

		[Fact]
		public void CallUpdateOfCrmEnabledAssistantStartsTheCallNotifier()
		{
			string slog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CRM", "stand-in.log");
			// Only log text written after this offset is inspected, so lines from earlier runs do
			// not count.
			long lstart = File.Exists(slog) ? new FileInfo(slog).Length : 0;
			IniFolder.Config["CRM"]["Enabled"].Int32 = 1;
			ShowMainForm();

			m_ps.Input("ring 0301234567 100");

			// The log must show the notifier started with the caller's number, and its new part
			// must begin with the CRM program's own entry.
			Assert.True(Pump(() => Logged(slog, lstart).Contains("CallNotifier.exe /N:S /T:I /I:1 /C:0301234567")));
			Assert.StartsWith("BRIVOLIA Assistant CRM.exe", Logged(slog, lstart));
		}

		[Fact]
		public void CallEventWithoutSourceOrSessionIsPassedOver()
		{
			IniFolder.Config["CRM"]["Enabled"].Int32 = 1;
			ShowMainForm();
			// The event carries no source extension, and CallUpdate gets a null session. The test
			// passes as long as neither call throws.
			OPActiveConnection opac = new OPActiveConnection { CallID = 77, Status = OPConStat.Ringing, ExternalParty = "0301234567" };
			typeof(MainForm).GetMethod("Dispatch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_form,
				new object[] { new OPPhoneSystemEvent { NotifyType = OPNotificationType.Add, RecID = 77, ConfObject = opac }, m_form._primarySess });
			CallHistory.Root.CallUpdate(new OPActiveConnection { CallID = 78, SourceDN = new OPExtension { Number = "100" }, Status = OPConStat.Ringing }, OPNotificationType.Add, null);
		}

		[Fact]
		public void Browse2URLOfTheServerOpensTheUrlAtTheServersAddress()
		{
			// The browser is replaced by a shell script, set through BROWSER, that writes its
			// first argument to a temp file. This lets the opened URL be read back.
			string sopened = Path.GetTempFileName(), sbrowser = sopened + ".sh";
			File.WriteAllText(sbrowser, "echo \"$1\" > " + sopened + "\n");
			Environment.SetEnvironmentVariable("BROWSER", "sh " + sbrowser);
			try
			{
				ShowMainForm();
				m_ps.Input("url 100 http://{serverip}:8080/x");
				// The {serverip} placeholder is replaced with the server's address, here
				// 127.0.0.1.
				Assert.True(Pump(() => File.ReadAllText(sopened).Trim() == "http://127.0.0.1:8080/x"));
			}
			finally
			{
				// BROWSER is cleared and both files deleted even when the assertion fails.
				Environment.SetEnvironmentVariable("BROWSER", null);
				File.Delete(sopened);
				File.Delete(sbrowser);
			}
		}

		static string Logged(string spath, long lpos)
		{
			if (!File.Exists(spath))
				return "";
			// Opened with FileShare.ReadWrite so it can be read while the CRM process still holds
			// the log open. A missing file reads as empty.
			using (FileStream fs = new FileStream(spath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				fs.Position = lpos;
				return new StreamReader(fs).ReadToEnd();
			}
		}
	}
}
