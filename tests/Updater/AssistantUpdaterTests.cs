/*
 * Tests the updater's version commit, TAPI rollback, process lookup and a full update run,
 * reaching non-public members by reflection. The collection attribute keeps tests that touch the
 * shared instPackage.bin under common application data from running at the same time. Those tests
 * save that file first and restore or delete it in finally. The update test builds a client
 * folder, two store folders and a rollback folder. It drives the copy and rollback methods
 * directly, then runs a complete updater on its own message loop and checks the files, the
 * committed version, the program starts and the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using sollavex.sip;
using sollavex.update;
using Xunit;

namespace sollavex.tests.Updater
{
	[Collection("instPackage.bin")]
	public class AssistantUpdaterTests
	{
		static object Call(AssistantUpdater updater, string method, params object[] args)
		{
			// Exceptions from the invoked method arrive wrapped in TargetInvocationException,
			// which the failed-store check unwraps.
			return typeof(AssistantUpdater).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(updater, args);
		}

		[Fact]
		public void CommittedVersionIsReadBackByTheAssistantsVersionCheck()
		{
			Type checker = Type.GetType("sollavex.assistant.client.UpdateChecker, sollavex.assistant.client", true);
			// The checker comes from another assembly loaded by name, and the true argument lets a
			// non-public constructor be used.
			object uc = Activator.CreateInstance(checker, true);
			MethodInfo needsUpdate = checker.GetMethod("NeedsUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
			string bin = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant", "bin");
			string file = Path.Combine(bin, "instPackage.bin");
			Directory.CreateDirectory(bin);
			byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
			try
			{
				// A longer version first: the shorter one must not keep its tail.
				AssistantUpdater.CommitAvVersion("12.34.5678.9");
				AssistantUpdater.CommitAvVersion("1.0.7");
				// After committing 1.0.7, checking 1.0.7 needs no update while 1.0.8 does.
				Assert.False((bool)needsUpdate.Invoke(uc, new object[] { "1.0.7" }));
				Assert.True((bool)needsUpdate.Invoke(uc, new object[] { "1.0.8" }));
			}
			finally
			{
				if (saved != null)
					File.WriteAllBytes(file, saved);
				else
					File.Delete(file);
			}
		}

		[Fact]
		public void TapiRollbackWithoutAnOldDriverRestoresTheClientLibrary()
		{
			Library.SipSessionTests.SetUpLibrary();
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "tapi"));
			Directory.CreateDirectory(Path.Combine(dir, "client"));
			File.WriteAllText(Path.Combine(dir, "tapi", "client.dll"), "old");
			try
			{
				// The third element receives the ref or out bool that reflection writes back after
				// RollBackTapi returns.
				object[] args = { Path.Combine(dir, "tapi"), Path.Combine(dir, "client"), false };
				typeof(AssistantUpdater).Assembly.GetType("sollavex.update.TAPIUpdate", true).GetMethod("RollBackTapi", BindingFlags.Static | BindingFlags.Public).Invoke(null, args);
				Assert.False((bool)args[2]);
				// With no old driver, the client.dll from the tapi folder is copied into the
				// client folder, and its "old" content proves it.
				Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "client", "client.dll")));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void AProcessThatHasEndedGetsNoOwnerOrCommandLine()
		{
			Process p = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
			// Waiting for exit ensures the lookup sees a process that has already ended.
			p.WaitForExit();
			object[] args = { p.Id, null, null };
			typeof(AssistantUpdater).Assembly.GetType("sollavex.update.WMIFunctions").GetMethod("GetProcessInfoByPID").Invoke(null, args);
			// Reflection writes the two out arguments back into args, and both must be empty
			// strings.
			Assert.Equal(new object[] { p.Id, "", "" }, args);
		}

		[Fact]
		public void ModeOneRunCopiesStoresKeepsBackupAndRollsBackAFailedStore()
		{
			Log.Logger = new Logger("brivoLiaUpdaterClient", true, true, @"BRIVOLIA Assistant\Logs") { LogLevel = Logger.Level.Xtra };
			// The trimmed lower-case user name is used both as the updater argument and for every
			// store lookup, so all paths agree.
			string user = Environment.UserName.Trim().ToLower();
			string client = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(client);
			File.WriteAllText(Path.Combine(client, "a.txt"), "old");
			// The second store needs the folder "sub", where a file stands.
			File.WriteAllText(Path.Combine(client, "sub"), "file");
			// The program stand-in serves as the assistant and as the phone; each start adds a line to stand-in.log.
			foreach (string exe in new[] { "sollavex.assistant.client.exe", "BRIVOLIAPhone.exe" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BRIVOLIAPhone.exe"), Path.Combine(client, exe));
			string standIn = Path.Combine(client, "stand-in.log");
			// A random id without a dot makes store names unique to this run.
			string id = Path.GetRandomFileName().Replace(".", "");
			string bin = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant", "bin");
			string version = Path.Combine(bin, "instPackage.bin");
			Directory.CreateDirectory(bin);
			byte[] saved = File.Exists(version) ? File.ReadAllBytes(version) : null;
			using (AssistantUpdater updater = new AssistantUpdater(new[] { user, "1", "0", client }))
			{
				// Reading Handle makes the form create its window before any of its methods are
				// called.
				IntPtr handle = updater.Handle;
				string good = updater.GetFolderFromStore("t" + id + "_", user), bad = updater.GetFolderFromStore("u" + id + "_sub", user);
				string rollBack = updater.GetFolderFromStore("RollBack", user);
				try
				{
					Directory.CreateDirectory(good);
					File.WriteAllText(Path.Combine(good, "a.txt"), "new");
					File.WriteAllText(Path.Combine(good, "b.txt"), "added");
					Directory.CreateDirectory(bad);
					File.WriteAllText(Path.Combine(bad, "c.txt"), "c");
					// The rollback folder is recreated empty so it holds only backups from this
					// run.
					if (Directory.Exists(rollBack))
						Directory.Delete(rollBack, true);
					Directory.CreateDirectory(rollBack);
					// These non-public fields point the updater at the test folders.
					typeof(AssistantUpdater).GetField("m_clientdir", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updater, client);
					typeof(AssistantUpdater).GetField("_rollBackPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updater, rollBack);

					// A successful copy moves the new files into the client folder, keeps the old
					// a.txt in rollback and leaves the store folder empty.
					Assert.True((bool)Call(updater, "UpdateCopyFiles", "t" + id + "_", user));
					Assert.Equal("new", File.ReadAllText(Path.Combine(client, "a.txt")));
					Assert.Equal("added", File.ReadAllText(Path.Combine(client, "b.txt")));
					Assert.Equal("old", File.ReadAllText(Path.Combine(rollBack, "a.txt")));
					Assert.Empty(Directory.GetFiles(good));

					Assert.IsAssignableFrom<IOException>(Assert.Throws<TargetInvocationException>(() => Call(updater, "UpdateCopyFiles", "u" + id + "_sub", user)).InnerException);
					// Rollback restores a.txt to "old", and the failed store keeps c.txt because
					// it was never copied.
					Assert.True((bool)Call(updater, "RollBackFiles", rollBack));
					Assert.Equal("old", File.ReadAllText(Path.Combine(client, "a.txt")));
					Assert.True(File.Exists(Path.Combine(bad, "c.txt")));

					// The whole run closes the assistant and the phone, copies the store, commits the version,
					// drops the backup and starts the assistant again. A failure would stop at a message box.
					File.WriteAllText(Path.Combine(good, "a.txt"), "newer");
					// The log length before the run is recorded so that only lines written by the
					// run are searched for ":E: ".
					string log = File.Exists(Log.Logger.FullPath) ? File.ReadAllText(Log.Logger.FullPath) : "";
					// Arguments are user, "1", target version 1.0.8, client folder and store name.
					// The background thread stops a stuck run from keeping the test process alive,
					// and Join waits at most 60 seconds.
					Thread run = new Thread(() => Application.Run(new AssistantUpdater(new[] { user, "1", "1.0.8", client, "t" + id + "_" }))) { IsBackground = true };
					run.Start();
					Assert.True(run.Join(60000));
					Assert.Equal("newer", File.ReadAllText(Path.Combine(client, "a.txt")));
					Assert.False(Directory.Exists(rollBack));
					// The version file is RC2-decrypted with key "1234" and read as ASCII.
					Assert.Equal("1.0.8", Encoding.ASCII.GetString(Crypter.RC2Decrypt(File.ReadAllBytes(version), "1234")));
					Assert.True(SpinWait.SpinUntil(() => File.ReadAllLines(standIn).Contains("sollavex.assistant.client.exe"), 10000));
					Assert.Contains("sollavex.assistant.client.exe -cmd exit", File.ReadAllLines(standIn));
					Assert.Contains("BRIVOLIAPhone.exe close", File.ReadAllLines(standIn));
					Assert.DoesNotContain(":E: ", File.ReadAllText(Log.Logger.FullPath).Substring(log.Length));
				}
				finally
				{
					// Ends the restarted stand-in, which reads its log every 200 ms.
					File.AppendAllText(standIn, "/N:M /M:E" + Environment.NewLine);
					Thread.Sleep(1000);
					if (saved != null)
						File.WriteAllBytes(version, saved);
					else
						File.Delete(version);
					foreach (string dir in new[] { good, bad, rollBack, client })
						if (Directory.Exists(dir))
							Directory.Delete(dir, true);
				}
			}
		}
	}
}
