// Stand-in for the phone system server, not part of the product: a console program built on the
// sollavex library's SIP stack (SIPCommander with server sessions). It logs extensions in by their
// PIN, sends them the DNs, global parameters, time and updates address of its data and settings
// files, and the call, state, chat and browse-to-URL events made by its standard input lines or by the
// assistants' phone-book searches, PBX commands and chats.
// Start: mono PhoneSystem.exe [settings file, default PhoneSystem.ini next to the exe]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using sollavex.assistant;
using sollavex.sip;

namespace PhoneSystem
{
	public class PhoneSystem : SIPCommander<PhoneSession>
	{
		public readonly List<OPDN> DNs = new List<OPDN>();
		readonly Dictionary<string, string> m_pins = new Dictionary<string, string>();
		readonly List<OPPhoneBookEntry> m_book = new List<OPPhoneBookEntry>();
		// A connection's RecID is its index + 1; hung-up connections stay, with status Disconnected.
		readonly List<OPActiveConnection> m_conns = new List<OPActiveConnection>();
		readonly Queue<string> m_input = new Queue<string>();
		string m_updatesurl;
		int m_lastcallid;

		public static void Main(string[] args)
		{
			OPGlobals.RegisterSerializableTypes();
			PhoneSystem ps = new PhoneSystem(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneSystem.ini"));
			ps.Start();
			ps.m_transport.PacketAccept = UDPPacketAccept.AcceptLoopbackOnly; // the library binds all addresses
			Console.WriteLine("Phone system stand-in on 127.0.0.1:{0}. Input: ring <from> <to> | answer <call> | hold <call> | hangup <call> | state <ext> <state> | chat <from> <to> <text> | url <ext> <url> | quit", ps.ListenerPort);
			string sline;
			while ((sline = Console.ReadLine()) != "quit")
			{
				if (sline == null)
					Thread.Sleep(Timeout.Infinite);
				ps.Input(sline);
			}
			ps.Stop();
		}

		public PhoneSystem(string ssettings)
		{
			Dictionary<string, string> set = new Dictionary<string, string>();
			foreach (string sline in File.ReadAllLines(ssettings))
				if (sline.Contains("=") && !sline.StartsWith(";"))
					set[sline.Substring(0, sline.IndexOf('=')).Trim()] = sline.Substring(sline.IndexOf('=') + 1).Trim();
			ListenerPort = int.Parse(set["Port"]);
			// The stub listens only on loopback and, in Main, accepts only loopback packets,
			// whereas a real phone system takes connections from clients on the network.
			ListenerIP = IPAddress.Loopback;
			set.TryGetValue("UpdatesURL", out m_updatesurl);

			foreach (string sline in File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ssettings)), set["Data"])))
			{
				string[] f = sline.Split(';');
				if (f[0] == "ext")
				{
					m_pins[f[1]] = f[3];
					DNs.Add(new OPExtension { Number = f[1], Name = f[2], UserStatus = (OPUserStatus)Enum.Parse(typeof(OPUserStatus), f[4]) });
				}
				else if (f[0] == "queue" || f[0] == "ringgroup")
				{
					List<OPDN> members = f[3].Split(',').Select(Find).ToList();
					OPDN dn = f[0] == "queue" ? (OPDN)new OPQueue { Members = members } : new OPRingGroup { Members = members };
					dn.Number = f[1];
					dn.Name = f[2];
					DNs.Add(dn);
				}
				else if (f[0] == "book")
					m_book.Add(new OPPhoneBookEntry(f[1], f[2], f[3]));
			}
		}

		OPDN Find(string snumber)
		{
			return DNs.Find(dn => dn.Number == snumber);
		}

		public void Input(string sline)
		{
			lock (m_input)
				m_input.Enqueue(sline);
		}

		// Runs on the stack's worker thread, like the handling of received packets.
		public override void OnIteration()
		{
			while (true)
			{
				string sline;
				lock (m_input)
				{
					if (m_input.Count == 0)
						return;
					sline = m_input.Dequeue();
				}
				string[] a = sline.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					switch (a.Length > 0 ? a[0] : "")
					{
						case "ring": Dial(a[1], a[2]); break;
						case "answer": Change(int.Parse(a[1]), OPConStat.Connected); break;
						case "hold": Change(int.Parse(a[1]), OPConStat.OnHold); break;
						case "hangup": Change(int.Parse(a[1]), OPConStat.Disconnected); break;
						case "state":
							OPExtension ext = (OPExtension)Find(a[1]);
							ext.UserStatus = (OPUserStatus)Enum.Parse(typeof(OPUserStatus), a[2], true);
							Notify(OPNotificationType.Update, ext);
							break;
						case "chat":
							OPCustomOperation op = new OPCustomOperation(2);
							op.SetDataParameter("s", a[1]);
							op.SetDataParameter("d", a[2]);
							op.SetDataParameter("m", a[3]);
							Chat(op);
							break;
						case "url":
							OPCustomOperation url = new OPCustomOperation();
							url.SetDataParameter("Browse2URL", a[2]);
							Console.WriteLine(Send(a[1], url) ? "url {0}: {1}" : "url {0} (not logged in): {1}", a[1], a[2]);
							break;
						case "": break;
						default: throw new ArgumentException("unknown command");
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("{0}: {1}", sline, e.Message);
				}
			}
		}

		/// <summary>
		/// A call here is only a set of connection records and NOTIFY events. No phone rings and no
		/// audio is connected, unlike on a real phone system.
		/// </summary>
		void Dial(string sfrom, string sto)
		{
			int icallid = ++m_lastcallid;
			Console.WriteLine("call {0}: {1} -> {2}", icallid, sfrom, sto);
			Leg(icallid, sfrom, sto, OPConxDir.Out, OPConStat.Dialling);
			Leg(icallid, sto, sfrom, OPConxDir.In, OPConStat.Ringing);
		}

		// Only extensions have connections; an outside number is the ExternalParty of theirs.
		void Leg(int icallid, string sext, string sother, OPConxDir dir, OPConStat stat)
		{
			OPExtension ext = Find(sext) as OPExtension;
			if (ext == null)
				return;
			OPActiveConnection c = new OPActiveConnection { CallID = icallid, SourceDN = ext, ConnectedDN = Find(sother), ExternalParty = sother, Direction = dir, Status = stat, LastChangeTime = DateTime.Now };
			m_conns.Add(c);
			Notify(OPNotificationType.Add, c);
		}

		void Change(int icallid, OPConStat stat)
		{
			foreach (OPActiveConnection c in m_conns)
				if (c.CallID == icallid && c.Status != OPConStat.Disconnected)
				{
					c.Status = stat;
					c.LastChangeTime = DateTime.Now;
					Notify(stat == OPConStat.Disconnected ? OPNotificationType.DeletedRecord : OPNotificationType.Update, c);
				}
		}

		OPPhoneSystemEvent Event(OPNotificationType nt, object obj)
		{
			OPActiveConnection c = obj as OPActiveConnection;
			return new OPPhoneSystemEvent { NotifyType = nt, ConfObject = obj, RecID = c != null ? m_conns.IndexOf(c) + 1 : DNs.IndexOf((OPDN)obj) + 1 };
		}

		void Notify(OPNotificationType nt, object obj)
		{
			OPPhoneSystemEvent ev = Event(nt, obj);
			foreach (PhoneSession sess in Sessions)
				if (sess.State == SessionState.Connected)
					sess.SendSerializableObject(SipRequestTypes.NOTIFY, ev);
			OPActiveConnection c = obj as OPActiveConnection;
			OPExtension ext = obj as OPExtension;
			if (c != null)
				Console.WriteLine("{0} call {1}: {2} {3} {4} {5}", nt, c.CallID, c.SourceDN.Number, c.Direction, c.Status, c.ExternalParty);
			else
				Console.WriteLine("{0} {1}: {2}, {3}", nt, ext.Number, ext.UserStatus, ext.Registered ? "logged in" : "logged out");
		}

		void Chat(OPCustomOperation op)
		{
			if (!Send((string)op.GetDataParameter("d"), op))
				Console.WriteLine("chat {0} -> {1}: {2}", op.GetDataParameter("s"), op.GetDataParameter("d"), op.GetDataParameter("m"));
		}

		// To the logged-in sessions of the extension; false when it has none.
		bool Send(string sext, OPCustomOperation op)
		{
			bool bsent = false;
			foreach (PhoneSession sess in Sessions)
				if (sess.State == SessionState.Connected && sess.User == sext)
				{
					sess.SendSerializableObject(SipRequestTypes.OPERATION, op);
					bsent = true;
				}
			return bsent;
		}

		public bool CheckPin(string suser, string spin)
		{
			string sright;
			bool bok = m_pins.TryGetValue(suser ?? "", out sright) && sright == spin;
			Console.WriteLine("login {0} {1}", suser, bok ? "accepted" : "refused");
			return bok;
		}

		public void LoggedIn(PhoneSession sess)
		{
			foreach (OPDN dn in DNs)
				sess.SendSerializableObject(SipRequestTypes.NOTIFY, Event(OPNotificationType.Add, dn));
			OPGlobalParameters gp = new OPGlobalParameters { NamedParameters = new SortedList<string, string>() };
			gp.NamedParameters["QUEUES"] = string.Join(";", DNs.OfType<OPQueue>().Select(dn => dn.Number));
			gp.NamedParameters["RINGGROUPS"] = string.Join(";", DNs.OfType<OPRingGroup>().Select(dn => dn.Number));
			sess.SendSerializableObject(SipRequestTypes.NOTIFY, gp);
			sess.SendSerializableObject(SipRequestTypes.NOTIFY, new OPTimeSync());
			if (!string.IsNullOrEmpty(m_updatesurl))
				sess.SendSerializableObject(SipRequestTypes.NOTIFY, new OPUpdatesURL(m_updatesurl));
			foreach (OPActiveConnection c in m_conns)
				if (c.Status != OPConStat.Disconnected)
					sess.SendSerializableObject(SipRequestTypes.NOTIFY, Event(OPNotificationType.Add, c));
			Registered(sess.User);
		}

		public void Registered(string sext)
		{
			OPExtension ext = (OPExtension)Find(sext);
			ext.Registered = false;
			foreach (PhoneSession sess in Sessions)
				ext.Registered |= sess.User == sext && sess.State == SessionState.Connected;
			Notify(OPNotificationType.Update, ext);
		}

		public void Received(PhoneSession sess, object obj)
		{
			OPPhoneBookSearch q = obj as OPPhoneBookSearch;
			OPPBXCommand cmd = obj as OPPBXCommand;
			OPCustomOperation op = obj as OPCustomOperation;
			if (q != null)
			{
				foreach (OPPhoneBookEntry e in m_book.Where(e => (e.FirstName + " " + e.LastName + " " + e.PhoneNumber).IndexOf(q.SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0).Take(q.MaxResults))
				{
					e.StateID = q.StateID;
					sess.SendSerializableObject(SipRequestTypes.NOTIFY, e);
				}
			}
			else if (cmd != null)
			{
				string ssrc = string.IsNullOrEmpty(cmd.DNSource) ? sess.User : cmd.DNSource;
				string sdst = string.IsNullOrEmpty(cmd.Number) ? cmd.DNDestination : cmd.Number;
				if (cmd.Command == OPPBXCommands.MakeCall)
					Dial(ssrc, sdst);
				else if (cmd.Command == OPPBXCommands.Conference)
				{
					// Participants separated by ';'; call 0 asks for a new call.
					int icallid = cmd.CallID > 0 ? cmd.CallID : ++m_lastcallid;
					Console.WriteLine("conference {0}: {1} -> {2}", icallid, ssrc, sdst);
					foreach (string sp in sdst.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						Leg(icallid, sp, ssrc, OPConxDir.In, OPConStat.Ringing);
				}
				else
					Change(cmd.CallID, cmd.Command == OPPBXCommands.Answer ? OPConStat.Connected : OPConStat.Disconnected);
			}
			else if (op != null && op.OperationID == 2)
			{
				op.SetDataParameter("s", sess.User);
				Chat(op);
			}
		}
	}

	public class PhoneSession : SIPSession
	{
		bool m_loggedin;

		PhoneSystem Root
		{
			get { return (PhoneSystem)SipCommander; }
		}

		public override void OnConstruct()
		{
		}

		public override void OnTerminate()
		{
			if (m_loggedin)
			{
				Console.WriteLine("logout {0}", User);
				Root.Registered(User);
			}
		}

		public override bool OnAcceptEvent(SipUri senderuri, string sevent)
		{
			return true;
		}

		public override bool OnServerAuthenticating(string sauthorizationstring)
		{
			return Root.CheckPin(User, sauthorizationstring);
		}

		public override void OnStateChanged(SessionState oldstate, SessionState newstate)
		{
			if (newstate == SessionState.Connected)
			{
				m_loggedin = true;
				Root.LoggedIn(this);
			}
		}

		public override bool OnReceivedSerializableObject(SipPacketParser spp, object obj)
		{
			Root.Received(this, obj);
			return true;
		}
	}
}
