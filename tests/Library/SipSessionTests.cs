/*
 * Tests run a client session commander against a locally started phone-system server over loopback
 * and check login and the cloning of login parameters. Each test instance gets its own temp folder
 * holding the server's data and settings files, and starts the client commander in its
 * constructor. Every commander a test starts is added to m_commanders, so Dispose stops them all
 * before deleting the folder. Server start and client connection happen asynchronously, so tests
 * poll with WaitFor instead of checking once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using sollavex.assistant;
using sollavex.sip;
using Xunit;

namespace sollavex.tests.Library
{
	/// <summary>
	/// Client-side session created by the commander; it answers authorization with the PIN from its
	/// login parameters and collects every serializable object it receives.
	/// </summary>
	public class TestClientSession : SIPSession
	{
		public readonly List<object> Received = new List<object>();

		public override void OnConstruct()
		{
		}

		public override void OnTerminate()
		{
			// The disconnect delegate comes from the LoginParams passed to Login, and tests that
			// don't watch disconnects pass null.
			if (Conf.dlgtServerDisconnected != null)
				Conf.dlgtServerDisconnected(this);
		}

		public override string OnClientAuthorizing()
		{
			return Conf._pin;
		}

		public override bool OnReceivedSerializableObject(SipPacketParser spp, object obj)
		{
			// The list is locked because objects are added by the session while a test may read it
			// from its own thread.
			lock (Received)
				Received.Add(obj);
			return true;
		}
	}

	// Client and server sessions of the library's SIP stack on loopback; the server is the
	// phone-system stand-in, started on a free port with one extension, 100, PIN 1234.
	public class SipSessionTests : IDisposable
	{
		readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		readonly List<IDisposable> m_commanders = new List<IDisposable>();
		internal readonly SIPCommander<TestClientSession> m_client;

		// Both ends register the serializable types once per process, as Program.Main does, and log.
		internal static void SetUpLibrary()
		{
			// Locking on the type stops parallel test classes from registering twice, and a
			// negative UID for OPDN means registration has not happened yet.
			lock (typeof(OPGlobals))
				if (SerializationGlobals.UIDFromType(typeof(OPDN)) < 0)
					OPGlobals.RegisterSerializableTypes();
			Log.Logger = new Logger("sollavex.tests", true, true, Path.GetTempPath());
		}

		public SipSessionTests()
		{
			SetUpLibrary();
			Directory.CreateDirectory(m_dir);
			// Semicolon-separated record giving extension 100 the PIN 1234 that Login sends.
			File.WriteAllText(Path.Combine(m_dir, "data.txt"), "ext;100;Anna Berg;1234;Available\n");
			m_client = new SIPCommander<TestClientSession>(0) { ListenerIP = IPAddress.Any, MaxGracePeriod = 1 };
			m_client.Start();
			m_commanders.Add(m_client);
		}

		public void Dispose()
		{
			// Commanders are disposed before the folder is deleted, because the server was built
			// from the settings file inside it.
			m_commanders.ForEach(c => c.Dispose());
			Directory.Delete(m_dir, true);
		}

		internal PhoneSystem.PhoneSystem StartServer(int iport)
		{
			File.WriteAllText(Path.Combine(m_dir, "settings.ini"), "Port=" + iport + "\nData=data.txt\n");
			PhoneSystem.PhoneSystem ps = new PhoneSystem.PhoneSystem(Path.Combine(m_dir, "settings.ini")) { MaxGracePeriod = 1 };
			ps.Start();
			m_commanders.Add(ps);
			// With iport 0 the real port is known only once ListenerPort turns non-zero, and tests
			// then log in to that port.
			Assert.True(WaitFor(() => ps.ListenerPort != 0));
			return ps;
		}

		internal LoginParams Login(int iport, string spin, DelegateVoidSIPSession dlgtdisconnected, string sdestip = "127.0.0.1")
		{
			LoginParams lp = new LoginParams { _user = "100", _pin = spin, _event = "test", _useragent = "tests", _client_session_name = "p", _expires = 120, _destip = IPAddress.Parse(sdestip), _destport = iport, dlgtServerDisconnected = dlgtdisconnected };
			m_client.SetLogin(lp);
			return lp;
		}

		internal static bool WaitFor(Func<bool> cond)
		{
			// Polls up to 100 times at 100 ms, about 10 seconds, then evaluates once more so the
			// result reflects the final state.
			for (int i = 0; i < 100 && !cond(); i++)
				Thread.Sleep(100);
			return cond();
		}

		[Fact]
		public void LoginToAnotherLoopbackAddressFindsTheLocalAddress()
		{
			PhoneSystem.PhoneSystem ps = StartServer(0);
			Login(ps.ListenerPort, "1234", null, "127.0.1.1");

			Assert.True(WaitFor(() => m_client.IsClientConnected("p")));
		}

		[Fact]
		public void LoginParamsForReloginKeepTheBridge()
		{
			// Clone must carry _bridgeID across, so 7 in gives 7 out.
			Assert.Equal(7, new LoginParams { _bridgeID = 7 }.Clone()._bridgeID);
		}
	}
}
