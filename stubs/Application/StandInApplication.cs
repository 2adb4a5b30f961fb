// Stand-in for the application (the reader) that runs beside LanlaVel.exe: hosts the application
// channel for a root folder and a version, and asks the updater for an application update.
// Started as `mono Application.exe <root folder> <version>`; typed lines: `check` calls the
// updater's CheckAppUpdate, `quit` (or the end of the input) exits.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxbeVo.Api.WCF;

namespace ApplicationStandIn
{
	/// <summary>
	/// The application side, usable in-process: Start opens the channel, Stop closes it.
	/// </summary>
	public sealed class StandInApplication
	{
		private readonly TextWriter _output;
		private readonly UpdatorChannelClient _updatorChannelClient = new UpdatorChannelClient();
		private ApplicationChannelService _service;

		public StandInApplication(string root, string version, TextWriter output)
		{
			Root = Path.GetFullPath(root);
			Version = version;
			_output = TextWriter.Synchronized(output);
		}

		public string Root { get; private set; }

		public string Version { get; private set; }

		public string TempDirectory
		{
			get { return Path.Combine(Root, "temp"); }
		}

		public string SiteDirectory
		{
			get { return Path.Combine(Root, "data", "site"); }
		}

		public void Print(string line)
		{
			_output.WriteLine(line);
			_output.Flush();
		}

		/// <summary>
		/// Makes root\temp (where the updater downloads) and returns once the channel is open.
		/// </summary>
		public void Start()
		{
			Directory.CreateDirectory(TempDirectory);
			_service = new ApplicationChannelService(this);
			_service.Open();
			WaitFor(() => _service.IsOpen);
		}

		/// <summary>
		/// Returns once the channel has closed.
		/// </summary>
		public void Stop()
		{
			_service.Close();
			WaitFor(() => !_service.IsOpen);
		}

		/// <summary>
		/// Calls the updater's CheckAppUpdate and prints the reply, or the error.
		/// </summary>
		public ApplicationUpdateInfo CheckAppUpdate()
		{
			ApplicationUpdateInfo updateInfo = null;
			_updatorChannelClient.Query(updator =>
			{
				updateInfo = updator.CheckAppUpdate();
				Print(string.Format("CheckAppUpdate: {0} {1} {2}", updateInfo.HasNewVersion, updateInfo.Version, updateInfo.Description));
			}, error =>
			{
				Print("CheckAppUpdate failed: " + error.Message);
			});
			return updateInfo;
		}

		private static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed > TimeSpan.FromSeconds(30))
				{
					throw new TimeoutException("The application channel did not change state.");
				}
				Thread.Sleep(50);
			}
		}
	}

	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: mono Application.exe <root folder> <version>");
				return 1;
			}
			var application = new StandInApplication(args[0], args[1], Console.Out);
			application.Start();
			application.Print(string.Format("Application {0} (PID {1}) at {2}: channel open", application.Version, Process.GetCurrentProcess().Id, application.Root));

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line == "check")
				{
					application.CheckAppUpdate();
				}
				else if (line == "quit")
				{
					break;
				}
			}
			application.Stop();
			return 0;
		}
	}
}
