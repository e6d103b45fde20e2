/*
 * Drives the main window through call scenarios against a phone system started from
 * PhoneSystem.ini, feeding it text commands and pumping the UI until the expected state shows. The
 * constructor snapshots the three call log files, clears call history connections left by earlier
 * tests, starts the phone system and waits for the session view to fill. Dispose closes the form,
 * stops the phone system, restores or deletes each log and removes the SpeedDial section. Dialogs
 * the window opens are handled with WithModal, and private controls and handlers are reached by
 * reflection through Field and Call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;
using Xunit;
using static sollavex.tests.Assistant.ConfigurationTests;

namespace sollavex.tests.Assistant
{
	// Calls in the main window logged in (extension 100) at the phone-system stand-in with its
	// shipped settings and data (port 9030). The call log files and speed dials are put back.
	[Collection("Assistant main window")]
	public class CallTests : IDisposable
	{
		/// <summary>
		/// The inbound, outbound and missed logs. Each is snapshotted in the constructor and
		/// written back in Dispose.
		/// </summary>
		static readonly string[] s_logs = { CallHistory.InboundLogPath, CallHistory.OutboundLogPath, CallHistory.MissedLogPath };
		/// <summary>
		/// A null value marks a log that did not exist, so Dispose deletes that file instead of
		/// writing it back.
		/// </summary>
		readonly Dictionary<string, byte[]> m_logs = new Dictionary<string, byte[]>();
		readonly PhoneSystem.PhoneSystem m_ps;
		readonly MainForm m_form;

		public CallTests()
		{
			sollavex.tests.Library.SipSessionTests.SetUpLibrary();
			// The log directory is created first so the log files can be read and opened on a
			// fresh profile.
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant\\Logs"));
			foreach (string spath in s_logs)
				m_logs[spath] = File.Exists(spath) ? File.ReadAllBytes(spath) : null;
			// Calls of earlier tests' stand-ins, whose call ids start at 1 again.
			((System.Collections.IDictionary)typeof(CallHistory).GetField("m_connections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CallHistory.Root)).Clear();
			m_ps = new PhoneSystem.PhoneSystem(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneSystem.ini")) { MaxGracePeriod = 1 };
			m_ps.Start();
			m_form = SessionTests.NewMainForm();
			m_form.Show();
			// Tests start only once the second row of the session view holds five entries.
			Assert.True(SessionTests.Pump(() => View[1].SubItems.Count == 5));
		}

		public void Dispose()
		{
			// AppExiting is set before Close so the form closes for real when the test ends.
			m_form.AppExiting = true;
			m_form.Close();
			m_ps.Dispose();
			foreach (KeyValuePair<string, byte[]> log in m_logs)
				if (log.Value == null)
					File.Delete(log.Key);
				else
					File.WriteAllBytes(log.Key, log.Value);
			// Speed dial entries added by a test are not part of the snapshot, so the whole
			// section is deleted.
			IniFolder.Data["SpeedDial"].Delete();
		}

		ALVItemContainer View
		{
			get { return ((AdvancedListView)m_form._primarySess.Controls[0]).Items; }
		}

		// The calls shown in the session view, as "<extension> <-|-> <other party>".
		List<string> Calls
		{
			// Row 2 of the session view holds the calls; each call's "text" cell gives the string.
			get { return View[2].SubItems.Cast<ALVItem>().Select(c => (string)c["text"]).ToList(); }
		}

		/// <summary>
		/// Sends one command line to the phone system, then pumps the window until cond holds,
		/// failing the test otherwise.
		/// </summary>
		void Step(string sline, Func<bool> cond)
		{
			m_ps.Input(sline);
			Assert.True(SessionTests.Pump(cond));
		}

		static List<CallLogRecord> Records(string spath)
		{
			using (CallLogFile clf = CallHistory.OpenLogFile(spath))
				return clf.Cast<CallLogRecord>().ToList();
		}

		static bool Added(string spath, int icount, string scallerid)
		{
			List<CallLogRecord> recs = Records(spath);
			// Exactly one record must have been appended since the count was taken, and the newest
			// must carry the caller id and connection name. For example, icount 4 requires 5
			// records now.
			return recs.Count == icount + 1 && recs.Last().CallerID == scallerid && recs.Last().ConnectionName == "@Phone system stand-in";
		}

		[Fact]
		public void CallEventsAreLoggedInOutAndMissed()
		{
			// Counts are taken before any event, so Added can check that each step appends exactly
			// one record, whatever the logs already held.
			int iin = Records(CallHistory.InboundLogPath).Count, iout = Records(CallHistory.OutboundLogPath).Count, imissed = Records(CallHistory.MissedLogPath).Count;
			AdvancedListView history = Field<AdvancedListView>(m_form, "m_lvHistory");

			Step("ring 101 100", () => Calls.Contains("100 <- 101"));
			// Hanging up call 1 while it only rings logs it as missed. The ids 1, 2 and 3 follow
			// the order of the ring commands.
			Step("hangup 1", () => Added(CallHistory.MissedLogPath, imissed, "101"));
			// The missed call lands in the third row of the history view. Rows 0 and 1 are checked
			// for the inbound and outbound calls at the end.
			Assert.EndsWith("  101  @Phone system stand-in", (string)history.Items[2].SubItems[0]["text"]);
			// The balloon's type is matched by name and its Title read by reflection. Last picks
			// the newest balloon if several are open.
			Form balloon = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "BalloonWindow");
			Assert.Equal("Missed call from 101", balloon.GetType().GetProperty("Title", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(balloon));
			Assert.True(SessionTests.TrayShows("m_icon_missed"));

			Step("ring 101 100", () => Calls.Contains("100 <- 101"));
			// Once answered, every call in the view shows the internal-call status text taken from
			// the UI resources.
			Step("answer 2", () => View[2].SubItems.Cast<ALVItem>().All(c => (string)c["st"] == IniFolder.UIRes["SessionUserCtrl"]["InternalCall"].Value));
			Step("hangup 2", () => Added(CallHistory.InboundLogPath, iin, "101"));
			Step("ring 100 102", () => Calls.Contains("100 -> 102"));
			Step("hangup 3", () => Added(CallHistory.OutboundLogPath, iout, "102"));

			Assert.Equal(imissed + 1, Records(CallHistory.MissedLogPath).Count);
			Assert.EndsWith("  101  @Phone system stand-in", (string)history.Items[0].SubItems[0]["text"]);
			Assert.EndsWith("  102  @Phone system stand-in", (string)history.Items[1].SubItems[0]["text"]);
		}

		[Fact]
		public void PhoneBookMatchesAreOfferedAndTheChosenOneIsDialled()
		{
			// Expected offers come from the "book;" lines of PhoneSystem.data. Fields 1 to 3 are
			// joined and searched for "smith" ignoring case, and each match is shown as field1
			// field2 " - " field3; a line book;A;B;123 would be offered as "A B - 123".
			List<string> expected = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneSystem.data"))
				.Where(l => l.StartsWith("book;")).Select(l => l.Split(';'))
				.Where(f => (f[1] + " " + f[2] + " " + f[3]).IndexOf("smith", StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(f => f[1] + " " + f[2] + " - " + f[3]).ToList();
			Assert.NotEmpty(expected);
			List<string> offered = null;

			WithModal(f =>
			{
				Field<TextBox>(f, "m_txtNumber").Text = "smith";
				ComboBox cmb = Field<ComboBox>(f, "m_cmbNumber");
				// The combo box fills after the text changes, so the test pumps until it holds as
				// many items as expected.
				SessionTests.Pump(() => cmb.Items.Count == expected.Count);
				offered = cmb.Items.Cast<object>().Select(i => i.ToString()).ToList();
				cmb.SelectedIndex = 0;
				Call(f, "m_btnOK_Click", f, EventArgs.Empty);
			}, () => Call(m_form, "btnMakeCall", null, EventArgs.Empty));

			Assert.Equal(expected, offered);
			// The last space-separated word of the first offer is its number, which must show up
			// as an outgoing call from 100.
			Assert.True(SessionTests.Pump(() => Calls.Contains("100 -> " + expected[0].Split(' ').Last())));
		}

		[Fact]
		public void EmptyNumberIsRefused()
		{
			int iboxes = 0;
			using (MakeCallForm mcf = new MakeCallForm())
			{
				mcf.Show();
				Field<TextBox>(mcf, "m_txtNumber").Text = "   ";
				// A number of spaces only must raise exactly one message box, which the handler
				// closes; the dialog then must not end with OK.
				WithModal(f => { iboxes++; f.Close(); }, () => Call(mcf, "m_btnOK_Click", mcf, EventArgs.Empty));

				Assert.Equal(1, iboxes);
				Assert.NotEqual(DialogResult.OK, mcf.DialogResult);
			}
		}

		[Fact]
		public void ConferenceOfTwoSelectedExtensionsRingsBoth()
		{
			WithModal(f =>
			{
				ListBox available = ((ConferenceSettings)f).lbxAvailable;
				// The conference dialog lists the other extensions as number, two spaces, name.
				// Adding both selected entries gives each number followed by a semicolon.
				Assert.Equal(new[] { "101  Boris Klein", "102  Clara Vogt" }, available.Items.Cast<object>().Select(i => i.ToString()));
				available.SetSelected(0, true);
				available.SetSelected(1, true);
				Call(f, "btnAddParticipant_Click", f, EventArgs.Empty);
				Assert.Equal("101;102;", ((ConferenceSettings)f).GetParticipantsStr());
				f.DialogResult = DialogResult.OK;
			}, () => Call(m_form, "btnConference", null, EventArgs.Empty));

			Assert.True(SessionTests.Pump(() => Calls.Contains("101 <- 100") && Calls.Contains("102 <- 100")));
		}

		[Fact]
		public void SpeedDialAddedIsListedAndDialled()
		{
			WithModal(f =>
			{
				((SpeedDialEntryForm)f).Number = "102";
				((SpeedDialEntryForm)f).EntryName = "Clara";
				Call(f, "m_btnOK_Click", f, EventArgs.Empty);
			}, () => Call(m_form, "m_mnuSpeedDialAdd_Click", null, EventArgs.Empty));

			// Saving stores the entry in the SpeedDial section with the number as key and the name
			// as value. The list shows it as name, two spaces, number.
			Assert.Equal("Clara", IniFolder.Data["SpeedDial"]["102"].Value);
			AdvancedListView list = Field<AdvancedListView>(m_form, "m_lvSpeedDial");
			Assert.Equal("Clara  102", list.Items[0]["text"]);
			list.SelectedItem = list.Items[0];
			// A left-button double-click on the selected entry dials its number from extension
			// 100.
			Call(m_form, "m_lvSpeedDial_MouseDoubleClick", list, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));

			Assert.True(SessionTests.Pump(() => Calls.Contains("100 -> 102")));
		}
	}
}
