/*
 * Runs the built client executable twice under Mono with a private configuration folder. The
 * second start carries an exit command for the first, and the test checks the exit code, the log
 * line and the configuration file written under that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace sollavex.tests.Assistant
{
	public class RemoteCommandTests
	{
		static Process Start(string exe, string args, string appdata)
		{
			// The executable path is quoted so that spaces in the build folder do not split it.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
			psi.UseShellExecute = false;
			// MONO_IOMAP=all has Mono map backslashes and letter case in file paths.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			// XDG_CONFIG_HOME moves the assistant's data into the temporary folder, where the log
			// and config.ini are looked for below.
			psi.EnvironmentVariables["XDG_CONFIG_HOME"] = appdata;
			return Process.Start(psi);
		}

		[Fact]
		public void SecondStartWithExitCommandEndsTheRunningAssistant()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sollavex.assistant.client.exe");
			string appdata = Path.Combine(Path.GetTempPath(), "assistant-" + Guid.NewGuid().ToString("N"));
			Process first = Start(exe, string.Empty, appdata);
			try
			{
				// The command is refused until the main window listens; each try is a new start.
				Stopwatch sw = Stopwatch.StartNew();
				// Each round is one command start, allowed 30 seconds, followed by 2 seconds of
				// waiting on the first process, for at most 90 seconds in all.
				while (!first.HasExited && sw.Elapsed < TimeSpan.FromSeconds(90))
				{
					// The command names the current user, the same user the first instance runs
					// as.
					using (Process second = Start(exe, "-cmd username:\"" + Environment.UserName + "\" exit", appdata))
						Assert.True(second.WaitForExit(30000));
					first.WaitForExit(2000);
				}
				Assert.True(first.HasExited, "the assistant did not exit on the remote command");
				Assert.Equal(0, first.ExitCode);
				Assert.Contains("Remote command: exit", File.ReadAllText(Path.Combine(appdata, "BRIVOLIA Assistant", "Logs", "sollavex.assistant.client.exe.log")));
				Assert.True(File.Exists(Path.Combine(appdata, "BRIVOLIA Assistant", "Data", "config.ini")));
			}
			finally
			{
				// The first process is killed and the folder removed even when an assert failed.
				if (!first.HasExited)
					first.Kill();
				if (Directory.Exists(appdata))
					Directory.Delete(appdata, true);
			}
		}
	}
}
