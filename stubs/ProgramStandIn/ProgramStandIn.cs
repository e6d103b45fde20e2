// Stand-in for three outside programs the assistant starts, none of them part of the project: the
// CRM program, its call notifier and the softphone. The assistant's build places copies under their
// names where CRMnotifier and VoipPhoneHandler look for them. Each start appends a line, the file
// name and the arguments, to stand-in.log in the program's folder. Started without arguments, as
// the CRM program is, it keeps running, holding the CRM's running mutex, until the call notifier is
// started with the CRM's exit menu (/N:M /M:E).
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace ProgramStandIn
{
	public static class ProgramStandIn
	{
		public static void Main(string[] args)
		{
			string slog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stand-in.log");
			string sline = Path.GetFileName(typeof(ProgramStandIn).Assembly.Location) + string.Concat(args.Select(a => a.Contains(" ") ? " \"" + a + "\"" : " " + a));
			long lstart = Retry(() => Append(slog, sline));
			if (args.Length > 0)
				return;
			using (new Mutex(true, "BRIVOLIA.Assistant.CRM.Integration.Running"))
				while (!Retry(() => ReadFrom(slog, lstart)).Contains("/N:M /M:E"))
					Thread.Sleep(200);
		}

		// Copies started together would both write at the log's end and one line would be lost, so a
		// lock file, which only one process can create, keeps the appends apart.
		static long Append(string slog, string sline)
		{
			FileStream flock = new FileStream(slog + ".lock", FileMode.CreateNew);
			try
			{
				File.AppendAllText(slog, sline + Environment.NewLine);
				return new FileInfo(slog).Length;
			}
			finally
			{
				flock.Dispose();
				File.Delete(slog + ".lock");
			}
		}

		static string ReadFrom(string spath, long lpos)
		{
			using (FileStream fs = new FileStream(spath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				fs.Position = lpos;
				return new StreamReader(fs).ReadToEnd();
			}
		}

		// Other copies may be writing the log at the same time.
		static T Retry<T>(Func<T> f)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					return f();
				}
				catch (IOException) when (i < 250)
				{
					Thread.Sleep(20);
				}
			}
		}
	}
}
