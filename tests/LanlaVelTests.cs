/*
 * Drives the LanlaVel updater end to end against an in-process UpdateServer and
 * StandInApplication. UpdaterChain lays out a release folder and an installed app folder, starts
 * the server on the release folder, launches programs under mono with their output captured into
 * Lines, and on Dispose kills them, stops the server and deletes everything. Some tests launch the
 * updater and wait for the notification lines that the application prints. Others set
 * UpdatorConfig.LocalInfo and call UpdateClientWrapper directly in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ApplicationStandIn;
using IxbeVo.Api.WCF;
using IxbeVo.Update;
using UpdateServerStandIn;
using Xunit;

namespace LanlaVel.Tests
{
	/// <summary>Collects the lines the stand-in application (or a process) prints.</summary>
	public sealed class Lines : TextWriter
	{
		/// <summary>
		/// Filled from the process output threads and read from the test thread, so every access
		/// takes the lock.
		/// </summary>
		private readonly List<string> _lines = new List<string>();

		public override Encoding Encoding { get { return Encoding.UTF8; } }

		public override void WriteLine(string value)
		{
			// A redirected stream reports null Data when it closes; such lines are stored but
			// skipped by both queries.
			lock (_lines) { _lines.Add(value); }
		}

		public string[] StartingWith(string prefix)
		{
			// An empty prefix returns every non-null line, which the run test uses to dump all
			// output into an assertion message.
			lock (_lines) { return _lines.Where(line => line != null && line.StartsWith(prefix)).ToArray(); }
		}

		public bool WaitFor(string text, int seconds = 60)
		{
			// Matches with Contains rather than equality, so WaitFor("channel open") succeeds on
			// any line that holds that text. The limit is converted from seconds to milliseconds.
			return Wait(() => { lock (_lines) { return _lines.Any(line => line != null && line.Contains(text)); } }, seconds * 1000);
		}

		/// <summary>
		/// Polls every 100 ms and returns false once more than the given milliseconds have passed.
		/// </summary>
		public static bool Wait(Func<bool> condition, int milliseconds)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds) { return false; }
				Thread.Sleep(100);
			}
			return true;
		}
	}

	/// <summary>
	/// A release folder served by the update server stand-in (in-process), an application root, and
	/// the processes a test starts (LanlaVel.exe, Application.exe), all gone on Dispose.
	/// </summary>
	public sealed class UpdaterChain : IDisposable
	{
		/// <summary>
		/// A unique folder per chain, so tests never share files.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "lanlavel-" + Guid.NewGuid().ToString("N"));
		private readonly UpdateServer _server;
		private readonly List<Process> _processes = new List<Process>();

		public UpdaterChain()
		{
			Write("release/application/version.txt", "1.1.0.0");
			Write("release/application/description.txt", "Faster paging");
			Write("release/application/files/Reader.exe", "reader 1.1");
			Write("release/application/files/data/settings.ini", "settings 1.1");
			Write("release/updator/version.txt", "1.0.0.1");
			Write("release/updator/files/LanlaVel.exe", "updater 1.0.0.1");
			// The site packs are chosen so that manga differs from the installed one (v2 against
			// v1), anime is equal, and webtoon is not installed. manga.count supplies the 12 that
			// the run test looks for.
			Write("release/sitepacks/manga.pack", "manga v2");
			Write("release/sitepacks/manga.count", "12");
			Write("release/sitepacks/anime.pack", "anime v1");
			Write("release/sitepacks/webtoon.pack", "webtoon v1");
			Write("app/Reader.exe", "reader 1.0");
			Write("app/data/site/manga.pack", "manga v1");
			Write("app/data/site/anime.pack", "anime v1");
			// The server sees only the release subfolder as its root.
			_server = new UpdateServer(PathOf("release"));
			_server.Start();
		}

		public string PathOf(string relativePath)
		{
			// Callers write relative paths with forward slashes; these are converted to the
			// platform's separator here.
			return Path.Combine(Folder, relativePath.Replace('/', Path.DirectorySeparatorChar));
		}

		public void Write(string relativePath, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relativePath)));
			File.WriteAllText(PathOf(relativePath), text);
		}

		public string Read(string relativePath)
		{
			// Returns null for a missing file, so assertions can check both content and absence.
			return File.Exists(PathOf(relativePath)) ? File.ReadAllText(PathOf(relativePath)) : null;
		}

		/// <summary>
		/// Starts `mono exe args` with MONO_IOMAP=all, its output going to lines; exe is the built
		/// program holding the given assembly (its CodeBase: the test runner may shadow-copy).
		/// </summary>
		public Process Start(System.Reflection.Assembly exe, string arguments, Lines lines)
		{
			// The exe path is quoted so a folder with spaces stays one argument. CodeBase is used
			// instead of Location so the built file runs, not a shadow copy.
			var info = new ProcessStartInfo("mono", "\"" + new Uri(exe.CodeBase).LocalPath + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			// MONO_IOMAP=all makes mono ignore case and backslash differences in paths.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			var process = new Process { StartInfo = info };
			process.OutputDataReceived += (sender, e) => lines.WriteLine(e.Data);
			process.ErrorDataReceived += (sender, e) => lines.WriteLine(e.Data);
			process.Start();
			// Asynchronous reading can only begin after Start; from then on the handlers append
			// lines as output arrives.
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			// Recorded so Dispose can end the process.
			_processes.Add(process);
			return process;
		}

		public Process StartUpdater(Lines lines)
		{
			// "privatia.welreza" is the one argument list the start guard lets through;
			// StartGuard_AnyOtherLaunchExitsAtOnceWithZero checks the others.
			return Start(typeof(Updator).Assembly, "privatia.welreza", lines);
		}

		public void Dispose()
		{
			foreach (var process in _processes)
			{
				if (!process.HasExited)
				{
					process.Kill();
				}
				// Waits even after Kill, so no process still holds files when the folder is
				// deleted.
				process.WaitForExit();
			}
			_server.Stop();
			Directory.Delete(Folder, true);
		}
	}

	public class LanlaVelTests
	{
		[Fact]
		public void StartGuard_AnyOtherLaunchExitsAtOnceWithZero()
		{
			var main = typeof(Updator).Assembly.EntryPoint;
			// Three argument lists: none, one other word, and the right word with an extra. For
			// each of them Main must return within 10 s.
			foreach (var args in new[] { new string[0], new[] { "other" }, new[] { "privatia.welreza", "extra" } })
			{
				object result = null;
				// A background thread, so a Main that hangs cannot keep the test process alive;
				// Invoke boxes Main's int result.
				var thread = new Thread(() => result = main.Invoke(null, new object[] { args })) { IsBackground = true };
				thread.Start();
				Assert.True(thread.Join(10000), "Main kept running for " + args.Length + " argument(s)");
				Assert.Equal(0, result);
			}
		}

		[Fact]
		public void Run_CheckLoopAtStart_InstallsTheApplicationAndNotifiesItsPacks()
		{
			using (var chain = new UpdaterChain())
			{
				var lines = new Lines();
				var application = new StandInApplication(chain.PathOf("app"), "1.0.0.0", lines);
				application.Start();
				try
				{
					chain.StartUpdater(new Lines());

					// On failure, the message lists everything the application printed.
					Assert.True(lines.WaitFor("NotifyNewApplicationVersion: True 1.1.0.0 Faster paging"), string.Join("\n", lines.StartingWith("")));
					Assert.True(lines.WaitFor("NotifyUpdateSitePacks: manga"));
					Assert.True(lines.WaitFor("NotifyNewSitePacks: webtoon"));
					Assert.Equal("reader 1.1", chain.Read("app/Reader.exe"));
					Assert.Equal("settings 1.1", chain.Read("app/data/settings.ini"));
					// Only the pack whose hash differs is changed; only the one not held is new.
					Assert.Single(lines.StartingWith("NotifyUpdateSitePacks:"));
					// The line carries manga.count's 12 followed by the pack's location on the
					// server host.
					Assert.Contains(" 12 http://api.updates.example:9095/sitepacks/manga.pack", lines.StartingWith("NotifyUpdateSitePacks:")[0]);
					Assert.Single(lines.StartingWith("NotifyNewSitePacks:"));
				}
				finally
				{
					application.Stop();
				}
			}
		}

		[Fact]
		public void CheckAppUpdate_OverTheUpdatorChannel_AnswersFalseOrTheNewVersion()
		{
			using (var chain = new UpdaterChain())
			{
				// The release version is set equal to the installed one so that the first check
				// reports no new version.
				chain.Write("release/application/version.txt", "1.0.0.0");
				var application = new StandInApplication(chain.PathOf("app"), "1.0.0.0", new Lines());
				application.Start();
				try
				{
					chain.StartUpdater(new Lines());
					ApplicationUpdateInfo current = null;
					// Retries for up to 60 s, because CheckAppUpdate gives null until the
					// updater's channel answers.
					Assert.True(Lines.Wait(() => (current = application.CheckAppUpdate()) != null, 60000));
					Assert.False(current.HasNewVersion);
					// Without a new version, Version and Description are empty strings rather than
					// the release's values.
					Assert.Equal("", current.Version);
					Assert.Equal("", current.Description);

					chain.Write("release/application/version.txt", "1.1.0.0");
					// The raised version is seen on the next check without restarting the updater.
					var update = application.CheckAppUpdate();
					Assert.True(update.HasNewVersion);
					Assert.Equal("1.1.0.0", update.Version);
					Assert.Equal("Faster paging", update.Description);
				}
				finally
				{
					application.Stop();
				}
			}
		}

		[Fact]
		public void IsApplicationHasNewVersion_AnswersFalseWhenTheInstallFails()
		{
			using (var chain = new UpdaterChain())
			{
				Directory.CreateDirectory(chain.PathOf("app/temp"));
				// The application info uses this test process's PID, so the application is seen as
				// running for the whole test.
				var applicationInfo = new ApplicationInfo(chain.PathOf("app/Reader.exe"), chain.PathOf("app/temp"), chain.PathOf("app"), Process.GetCurrentProcess().Id, "1.0.0.0", "4.0");
				UpdatorConfig.LocalInfo = new LocalInfo(applicationInfo, new UpdatorInfo(1, "1.0.0.1"), new ServerInfo("api.updates.example", UpdateServer.ThriftPort));
				// A read handle that shares only reading stops Reader.exe from being replaced,
				// which makes the install fail.
				using (new FileStream(chain.PathOf("app/Reader.exe"), FileMode.Open, FileAccess.Read, FileShare.Read)) // still in use
				{
					Assert.False(new UpdateClientWrapper().IsApplicationHasNewVersion().HasNewVersion);
				}
				// The failed install leaves the old content in place.
				Assert.Equal("reader 1.0", chain.Read("app/Reader.exe"));
			}
		}

		[Fact]
		public void PidWatch_ExitsWithZeroWithinCheckAppPeriodWhenTheApplicationIsGone()
		{
			using (var chain = new UpdaterChain())
			{
				var applicationLines = new Lines();
				var application = chain.Start(typeof(StandInApplication).Assembly, "\"" + chain.PathOf("app") + "\" 1.1.0.0", applicationLines);
				Assert.True(applicationLines.WaitFor("channel open"));
				var updater = chain.StartUpdater(new Lines());
				// An answer on the updator channel means LoadConfig has read the application's PID.
				Assert.True(Lines.Wait(() =>
				{
					// Sends "check" on standard input repeatedly, allowing 2 s for an answer each
					// time.
					application.StandardInput.WriteLine("check");
					return applicationLines.WaitFor("CheckAppUpdate: False", 2);
				}, 60000));

				application.StandardInput.WriteLine("quit");
				Assert.True(application.WaitForExit(30000));
				// Once the application is gone, the updater must exit within one CheckAppPeriod
				// plus a 5 s margin, and with code 0.
				Assert.True(updater.WaitForExit(UpdatorConfig.CheckAppPeriod + 5000), "LanlaVel still runs");
				Assert.Equal(0, updater.ExitCode);
			}
		}

		[Fact]
		public void UpdateUpdator_QueriesAndDownloads_ThenTheInstallStops()
		{
			using (var chain = new UpdaterChain())
			{
				Directory.CreateDirectory(chain.PathOf("app/temp"));
				var applicationInfo = new ApplicationInfo(chain.PathOf("app/Reader.exe"), chain.PathOf("app/temp"), chain.PathOf("app"), Process.GetCurrentProcess().Id, "1.0.0.0", "4.0");
				var server = new ServerInfo("api.updates.example", UpdateServer.ThriftPort);

				UpdatorConfig.LocalInfo = new LocalInfo(applicationInfo, new UpdatorInfo(1, "1.0.0.1"), server);
				new UpdateClientWrapper().UpdateUpdator();
				Assert.False(File.Exists(chain.PathOf("app/temp/LanlaVel.exe")));

				UpdatorConfig.LocalInfo = new LocalInfo(applicationInfo, new UpdatorInfo(1, "1.0.0.0"), server);
				var error = Assert.Throws<Exception>(() => new UpdateClientWrapper().UpdateUpdator());
				Assert.Contains("UpdatorGasket.exe", error.Message);
				Assert.Equal("updater 1.0.0.1", chain.Read("app/temp/LanlaVel.exe"));
			}
		}
	}
}
