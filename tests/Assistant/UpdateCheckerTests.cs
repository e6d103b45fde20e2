/*
 * Runs the update checker against a loopback HTTP server and a main window on its own STA thread.
 * Test code answers the checker's message boxes by invoking on that thread. The package file the
 * checker uses is saved in the constructor and restored in Dispose.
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
using ICSharpCode.SharpZipLib.Zip;
using sollavex.assistant.client;
using sollavex.sip;
using sollavex.update;
using Xunit;

namespace sollavex.tests.Assistant
{
	// The installed version is 1.0.7; a loopback HTTP server gives the update XML and holds the zip
	// request until m_zip is set, then answers 404. The checker's questions are answered here.
	[Collection("instPackage.bin")]
	public class UpdateCheckerTests : IDisposable
	{
		/// <summary>
		/// The update checker type is shared with UpdateUnpackTests.
		/// </summary>
		internal static readonly Type s_checker = Type.GetType("sollavex.assistant.client.UpdateChecker, sollavex.assistant.client", true);
		readonly string m_file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant", "bin", "instPackage.bin");
		readonly byte[] m_saved;
		readonly HttpListener m_http = new HttpListener();
		readonly List<string> m_requests = new List<string>();
		readonly ManualResetEvent m_zip = new ManualResetEvent(false);
		readonly string m_url;
		MainForm m_main;
		Thread m_ui;
		string m_version;

		public UpdateCheckerTests()
		{
			Log.Logger = new Logger("sollavex.tests", true, true, Path.GetTempPath());
			Directory.CreateDirectory(Path.GetDirectoryName(m_file));
			// The existing package file, if any, is kept so Dispose can restore it.
			m_saved = File.Exists(m_file) ? File.ReadAllBytes(m_file) : null;
			// This sets the installed version that the served versions are compared with.
			AssistantUpdater.CommitAvVersion("1.0.7");
			// Binding to port 0 lets the system pick a free port, which is read and released for
			// the HTTP listener.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int iport = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			m_http.Prefixes.Add("http://127.0.0.1:" + iport + "/");
			m_http.Start();
			m_http.BeginGetContext(Serve, null);
			m_url = "http://127.0.0.1:" + iport + "/upd/update.xml";
			ManualResetEvent ready = new ManualResetEvent(false);
			// The form and its handle are created on the new thread, so that thread owns them and
			// Invoke can reach them. The thread signals ready, then runs the message loop that the
			// checker's boxes need.
			m_ui = new Thread(() => { m_main = SessionTests.NewMainForm(); GC.KeepAlive(m_main.Handle); ready.Set(); Application.Run(); });
			m_ui.SetApartmentState(ApartmentState.STA);
			// A background thread cannot keep the test process alive.
			m_ui.IsBackground = true;
			m_ui.Start();
			ready.WaitOne();
		}

		public void Dispose()
		{
			// Releasing held zip requests lets Serve finish before the listener closes.
			m_zip.Set();
			// The form is disposed and its loop ended on its own thread, as Windows Forms
			// requires.
			m_main.Invoke(new MethodInvoker(() => { m_main.Dispose(); Application.ExitThread(); }));
			// Under Mono the loop may outlive ExitThread once a message box ran; left running, it reads the shared X
			// connection and can starve a later test's paint.
			if (!m_ui.Join(3000))
				m_ui.Abort();
			// Closing the listener ends the pending BeginGetContext, which Serve catches as
			// ObjectDisposedException.
			m_http.Close();
			if (m_saved != null)
				File.WriteAllBytes(m_file, m_saved);
			else
				File.Delete(m_file);
		}

		void Serve(IAsyncResult ar)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = m_http.EndGetContext(ar);
				// The next accept is started before this request is handled, so a held zip request
				// never blocks the update XML.
				m_http.BeginGetContext(Serve, null);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			// Serve runs on thread-pool threads, so the request log is locked here and in
			// Requested.
			lock (m_requests)
				m_requests.Add(ctx.Request.Url.AbsolutePath);
			if (ctx.Request.Url.AbsolutePath == "/upd/update.xml")
			{
				// The served version is whatever the current test last passed to Check.
				byte[] body = Encoding.UTF8.GetBytes("<assistantupdates><update><svnversion>" + m_version + "</svnversion><resource_name>u.zip</resource_name></update></assistantupdates>");
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
			}
			else
			{
				// The zip request waits until m_zip is set and then fails with 404.
				m_zip.WaitOne();
				ctx.Response.StatusCode = 404;
			}
			ctx.Response.Close();
		}

		void Check(string sversion)
		{
			m_version = sversion;
			// StartUpdates is called with true and the test server's URL.
			s_checker.GetMethod("StartUpdates", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { true, m_url });
		}

		bool Idle()
		{
			return (bool)s_checker.GetMethod("IsIdle", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { m_url });
		}

		Form Box()
		{
			// Message boxes show as a form whose type is nested in MessageBox. OpenForms is read
			// on the UI thread.
			return (Form)m_main.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().DeclaringType == typeof(MessageBox))));
		}

		void Answer(DialogResult dr)
		{
			Form box = Box();
			// Setting DialogResult closes the modal box with that answer.
			m_main.Invoke(new MethodInvoker(() => box.DialogResult = dr));
		}

		bool Requested(string spath)
		{
			lock (m_requests)
				return m_requests.Contains(spath);
		}

		[Fact]
		public void NewerVersionIsOfferedAndAnEqualOneIsNot()
		{
			// An equal version must finish without a box.
			Check("1.0.7");
			Assert.True(Library.SipSessionTests.WaitFor(Idle));
			Assert.True(Requested("/upd/update.xml"));
			Assert.Null(Box());

			Check("1.0.8");
			Assert.True(Library.SipSessionTests.WaitFor(() => Box() != null));
			// Declining the offer must leave the zip unrequested.
			Answer(DialogResult.No);
			Assert.True(Library.SipSessionTests.WaitFor(Idle));
			Assert.False(Requested("/upd/u.zip"));
		}

		[Fact]
		public void CheckStaysBusyWhileTheUpdateDownloads()
		{
			Check("1.0.8");
			Assert.True(Library.SipSessionTests.WaitFor(() => Box() != null));
			Answer(DialogResult.Yes);
			Assert.True(Library.SipSessionTests.WaitFor(() => Requested("/upd/u.zip")));
			// The pause gives the checker time to go idle if it wrongly stopped tracking the held
			// download.
			Thread.Sleep(300);
			Assert.False(Idle());

			m_zip.Set();
			Assert.True(Library.SipSessionTests.WaitFor(() => Box() != null));
			// The 404 on the zip brings up a second box, and the check only goes idle after it is
			// answered.
			Answer(DialogResult.OK);
			Assert.True(Library.SipSessionTests.WaitFor(Idle));
		}
	}

	// Unpacking a downloaded update, without the main window and its message loop.
	public class UpdateUnpackTests
	{
		/// <summary>
		/// Builds a zip holding one 3-byte entry and unpacks it with a checker instance made
		/// through its non-public constructor.
		/// </summary>
		static void Unpack(string sentry)
		{
			MemoryStream ms = new MemoryStream();
			// IsStreamOwner = false keeps the memory stream open after the zip stream is disposed,
			// so it can be rewound and read.
			using (ZipOutputStream zos = new ZipOutputStream(ms) { IsStreamOwner = false })
			{
				zos.PutNextEntry(new ZipEntry(sentry));
				zos.Write(new byte[] { 1, 2, 3 }, 0, 3);
			}
			ms.Position = 0;
			UpdateCheckerTests.s_checker.GetMethod("CopyZipFromHttp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(UpdateCheckerTests.s_checker, true), new object[] { ms });
		}

		[Fact]
		public void UnpackingMakesTheFoldersOfItsFilesAndStopsAtAFileItCannotWrite()
		{
			Library.SipSessionTests.SetUpLibrary();
			// Entries are unpacked under the assistant's Temp folder, which the cleanup relies on.
			string sstore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant", "Temp", "teststore_");
			try
			{
				Unpack("teststore_/sub/new.txt");
				// The missing sub folder is created on the way, and the file gets all 3 bytes.
				Assert.Equal(3, new FileInfo(Path.Combine(sstore, "sub", "new.txt")).Length);

				Directory.CreateDirectory(Path.Combine(sstore, "taken"));
				// A folder already holds the entry's name, so the write fails; reflection wraps
				// the error in TargetInvocationException.
				Assert.Throws<TargetInvocationException>(() => Unpack("teststore_/taken"));
			}
			finally
			{
				if (Directory.Exists(sstore))
					Directory.Delete(sstore, true);
			}
		}
	}
}
