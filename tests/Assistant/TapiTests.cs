/*
 * Drives the TAPI bridge's static call handling directly through reflection and reads its command
 * queue. Each test sets the dialing mode, feeds call events for user 100, and then checks the
 * queued commands. The constructor and Dispose set and restore the bridge's static state, which
 * all tests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.data;
using Xunit;

namespace sollavex.tests.Assistant
{
	// The TAPI bridge's call handling, reached by reflection: under Mono the native TAPI client does not load, so the
	// bridge is marked loaded here and its command queue is read instead of the driver.
	[Collection("Assistant main window")]
	public class TapiTests : IDisposable
	{
		/// <summary>
		/// Loading the type by name throws at once if the assembly or type is missing.
		/// </summary>
		static readonly Type s_tapi = Type.GetType("sollavex.assistant.client.TCXTAPI, sollavex.assistant.client", true);
		/// <summary>
		/// The configured dialing mode is saved so Dispose can put it back.
		/// </summary>
		readonly string m_mode = IniFolder.Config["Dialing"]["Mode"].Value;
		readonly SIPClientSession m_sess = new SIPClientSession();

		static T Field<T>(string sname)
		{
			return (T)s_tapi.GetField(sname, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		public TapiTests()
		{
			sollavex.tests.Library.SipSessionTests.SetUpLibrary();
			// User 100 makes connections whose source is extension 100 count as this session's own
			// calls.
			m_sess.Conf._user = "100";
			// With the load-failed flag cleared, HandleCalls queues commands instead of skipping
			// TAPI.
			s_tapi.GetField("_sTapiLoadFailed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}

		public void Dispose()
		{
			s_tapi.GetField("_sTapiLoadFailed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
			IniFolder.Config["Dialing"]["Mode"].Value = m_mode;
			// The pending calls, the call-to-handle map and the queue are static, so they are
			// emptied for the next test.
			Field<SortedList<string, MakeCallData>>("_sPendingCalls").Clear();
			Field<Dictionary<int, List<ulong>>>("_sTapiCalls").Clear();
			Field<Queue<TAPIQueueObj>>("_TAPIQueue").Clear();
		}

		void Handle(OPNotificationType nt, OPActiveConnection opac)
		{
			// HandleCalls receives the event, the connection and the session; RecID 3 is a fixed
			// record id.
			s_tapi.GetMethod("HandleCalls").Invoke(null, new object[] { new OPPhoneSystemEvent { NotifyType = nt, RecID = 3, ConfObject = opac }, opac, m_sess });
		}

		[Fact]
		public void OwnCallThatRingsThenConnectsIsMadeOnceAndReportedConnected()
		{
			IniFolder.Config["Dialing"]["Mode"].Value = "PBX";
			OPActiveConnection opac = new OPActiveConnection { CallID = 41, SourceDN = new OPExtension { Number = "100" }, ExternalParty = "0301234567", Status = OPConStat.Ringing, Direction = OPConxDir.In };
			Handle(OPNotificationType.Add, opac);
			// Handle 7 is recorded for call 41 between the Add and the Update, as the driver would
			// have done, so the connected report can carry it.
			Field<Dictionary<int, List<ulong>>>("_sTapiCalls")[41] = new List<ulong> { 7 };
			opac.Status = OPConStat.Connected;
			Handle(OPNotificationType.Update, opac);

			// The queue must hold exactly one MAKECALL followed by CALLCONNECTED, so the Update
			// must not start the call a second time.
			Assert.Equal(new[] { TapiCmd.MAKECALL, TapiCmd.CALLCONNECTED }, Field<Queue<TAPIQueueObj>>("_TAPIQueue").Select(q => q.TapiCommand).ToArray());
			Assert.Equal(7UL, Field<Queue<TAPIQueueObj>>("_TAPIQueue").Last().TAPIHandle);
		}

		[Fact]
		public void VoipFirstLegHungUpBeforeTheSecondDropsThePendingCall()
		{
			IniFolder.Config["Dialing"]["Mode"].Value = "VoIPPhone";
			SortedList<string, MakeCallData> pending = Field<SortedList<string, MakeCallData>>("_sPendingCalls");
			// A call waiting for its first leg, keyed by the dialed number and holding TAPI handle
			// 9.
			pending["0407654321"] = new MakeCallData(9);
			OPActiveConnection leg = new OPActiveConnection { CallID = 5, SourceDN = new OPExtension { Number = "100" }, ExternalParty = "0407654321", Status = OPConStat.Ringing };
			Handle(OPNotificationType.Add, leg);
			// A DeletedRecord right after the Add means the first leg ended before any second leg
			// appeared.
			Handle(OPNotificationType.DeletedRecord, leg);

			Assert.Empty(pending);
			// The drop is reported with the pending call's handle 9.
			Assert.Contains(Field<Queue<TAPIQueueObj>>("_TAPIQueue"), q => q.TapiCommand == TapiCmd.CALLDROPPED && q.TAPIHandle == 9);
		}
	}
}
