using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ComicReader.Core;
using ComicReader.Core.Data;
using ComicReader.Core.Enum;
using ComicReader.Core.Interface;
using ComicReader.Core.Keys;
using ComicReader.Core.Manager;
using ComicReader.Core.Property;
using DownloaderStandIn;
using WelreZa.Configuration.Enum;
using Xunit;

namespace ComicReader.Core.Tests
{
	/// <summary>The reader UI's engine: Run starts the UI thread, Invoke runs there and waits (as Control.Invoke).</summary>
	public sealed class TestUIEngine : IUIEngine, IDisposable
	{
		/// <summary>
		/// A first-in, first-out queue of actions, drained only by UIThread.
		/// </summary>
		private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();
		public Thread UIThread { get; private set; }

		public void Run()
		{
			// GetConsumingEnumerable blocks while the queue is empty. It ends once Dispose calls
			// CompleteAdding and the queued actions have run.
			UIThread = new Thread(() => { foreach (var action in _actions.GetConsumingEnumerable()) action(); }) { IsBackground = true };
			UIThread.Start();
		}

		public void Invoke(Action action)
		{
			// Already on the UI thread: the action runs directly, because queuing it would make
			// the UI thread wait on itself.
			if (!InvokeRequired) { action(); return; }
			Exception error = null;
			var done = new ManualResetEventSlim();
			// The exception is caught on the UI thread and rethrown on the caller. done is set in
			// finally, so a throwing action cannot leave the caller waiting.
			_actions.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
			done.Wait();
			if (error != null) { throw new InvalidOperationException("UI action failed", error); }
		}

		public bool InvokeRequired { get { return Thread.CurrentThread != UIThread; } }

		/// <summary>
		/// Queued actions still run; after them the UI thread's loop ends.
		/// </summary>
		public void Dispose() { _actions.CompleteAdding(); }
	}

	/// <summary>
	/// The stand-in downloader in-process, and the reader opened on its comic 0 (Run + LoadData, once:
	/// the reader channel opens once per process). Comic 0 "Alpha": 01 downloaded, 02 downloaded but
	/// page 002 missing from the library, 03 not downloaded; comic 1 "Beta": 01, 02 downloaded.
	/// </summary>
	public sealed class ReaderFixture : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "ComicReaderTests." + Guid.NewGuid().ToString("N"));
		public readonly StringWriter Output = new StringWriter();
		public readonly TestUIEngine Engine = new TestUIEngine();
		public readonly StandInDownloader Downloader;
		public Thread ReadyThread;
		public string OpenState;

		public ReaderFixture()
		{
			// Each page is a blank bitmap of the given size; the tests check only sizes and file
			// names.
			Page("Alpha/01/001.png", 600, 900); Page("Alpha/01/002.png", 600, 900);
			Page("Alpha/02/001.png", 800, 1000); Page("Alpha/02/002.png", 700, 700); Page("Alpha/02/003.png", 1000, 500);
			Page("Alpha/03/001.png", 400, 600); Page("Alpha/03/002.png", 400, 600);
			Page("Beta/01/001.png", 500, 500); Page("Beta/02/001.png", 500, 500);
			// The library gets all pages except Alpha/02/002 and episode 03, which gives the state
			// described in the class summary.
			ResetLibrary();
			// Set before the reader starts, so settings files go under Root.
			PropertyLoader.ComicReaderPropertyPath = Path.Combine(Root, "settings");
			Downloader = new StandInDownloader(Library, Path.Combine(Root, "source"), Output);
			Downloader.Start();
			// Comic 0, episode 1, page 2: the position OpenState later reports.
			Downloader.SendComicReadInfo(0, SectionId.Local, 1, 2);

			HostApplication.Run(Engine, 0, SectionId.Local, "");
			HostApplication.LoadData(() =>
			{
				ReadyThread = Thread.CurrentThread;
				OpenState = Describe(HostApplication.ComicData);
			});
			// WaitFor's false is not checked here. If the reader does not come up in time, the
			// first test sees OpenState null.
			WaitFor(() => OpenState != null && WCFCommunicationManager.Instance.ReaderService.IsOpen);
		}

		public string Library { get { return Path.Combine(Root, "library"); } }

		/// <summary>The library as it was, then the downloader switches the reader to the comic; returns Reset's arguments.</summary>
		public string Open(int comicIndex, bool resetLibrary = true)
		{
			if (resetLibrary) { ResetLibrary(); }
			string reset = null;
			// Records comic, episode and page, and whether Reset was raised on the UI thread.
			Action<int, int, int> onReset = (comic, episode, image) =>
				reset = string.Format("{0} {1} {2} {3}", comic, episode, image, Thread.CurrentThread == Engine.UIThread);
			HostApplication.ComicData.Reset += onReset;
			Downloader.OpenComic(comicIndex, SectionId.Local);
			Assert.True(WaitFor(() => reset != null), "no Reset for comic " + comicIndex);
			// Removed after the first Reset, so later switches do not overwrite the result.
			HostApplication.ComicData.Reset -= onReset;
			return reset;
		}

		public static string Describe(ComicData comic)
		{
			// Episodes are keyed by comic index and episode index.
			EpisodeData episode = comic.Episodes[new EpisodeKey(comic.Index, comic.CurrentEpisodeIndex)];
			return string.Format("{0}, {1} episodes, episode {2} page {3}: {4}", comic.Name, comic.Episodes.Count, comic.CurrentEpisodeIndex, comic.CurrentImageIndex,
				string.Join(", ", episode.Images.Select(image => string.Format("{0}{1}x{2}+{3}", image.Path == "" ? "" : Path.GetFileName(image.Path) + " ", image.Width, image.Height, image.Top))));
		}

		/// <summary>
		/// Polls every 20 ms for up to 20 s. It returns false rather than asserting, so each caller
		/// decides what a timeout means.
		/// </summary>
		public static bool WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed > TimeSpan.FromSeconds(20)) { return false; }
				Thread.Sleep(20);
			}
			return true;
		}

		private void ResetLibrary()
		{
			// Deletes the whole library, so pages a test downloaded do not reach the next one.
			if (Directory.Exists(Library)) { Directory.Delete(Library, true); }
			foreach (var page in new[] { "Alpha/01/001.png", "Alpha/01/002.png", "Alpha/02/001.png", "Alpha/02/003.png", "Beta/01/001.png", "Beta/02/001.png" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Library, page)));
				File.Copy(Path.Combine(Root, "source", page), Path.Combine(Library, page));
			}
		}

		private void Page(string page, int width, int height)
		{
			string file = Path.Combine(Root, "source", page);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (var bitmap = new Bitmap(width, height)) { bitmap.Save(file, ImageFormat.Png); }
		}

		public void Dispose()
		{
			// Ends the UI thread first. Close's callback is ignored, and the channel's state is
			// polled instead until it is closed.
			Engine.Dispose();
			WCFCommunicationManager.Instance.Close(() => { });
			WaitFor(() => !WCFCommunicationManager.Instance.ReaderService.IsOpen);
			Downloader.Stop();
			Directory.Delete(Root, true);
		}
	}

	public sealed class ComicReaderTests : IClassFixture<ReaderFixture>
	{
		private readonly ReaderFixture _fixture;

		public ComicReaderTests(ReaderFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// A static shared by every test, holding whatever comic the last test opened.
		/// </summary>
		private static ComicData Comic { get { return HostApplication.ComicData; } }

		[Fact]
		public void OpensComicFromDownloaderAtItsPosition()
		{
			// Pages scaled to the narrowest width (800), the missing page 002 keeps its place.
			Assert.Same(_fixture.Engine.UIThread, _fixture.ReadyThread);
			// Tops are running sums of the heights before them. 003.png is 1000x500, scaled to
			// 800x400, and sits at 0 + 1000 + 900 = 1900.
			Assert.Equal("Alpha, 3 episodes, episode 1 page 2: 001.png 800x1000+0, 800x900+1000, 003.png 800x400+1900", _fixture.OpenState);
		}

		[Fact]
		public void MovesBetweenEpisodes()
		{
			// Sets the position the downloader will hand over, then reopens comic 0 on a freshly
			// copied library.
			_fixture.Downloader.SendComicReadInfo(0, SectionId.Local, 1, 0);
			_fixture.Open(0);
			// Episode 2 is not loaded yet: its pages are not known.
			Assert.Null(Comic.Episodes[new ImageKey(0, 2, 0)]);
			// Moving to episode 1 page 1 is reported back to the downloader, and the log line
			// below shows it.
			Comic.ResetCurrentEpisode(1, 1);
			Assert.Equal(1, Comic.CurrentImageIndex);
			Assert.True(ReaderFixture.WaitFor(() => _fixture.Output.ToString().Contains("SendComicReadInfo 0 0: episode 1 page 1")));
			// The answer is (path, width, height, top). The missing page 002 gives null.
			Assert.Equal(Tuple.Create(Path.Combine(_fixture.Library, "Alpha", "02", "001.png"), 800, 1000, 0), Comic.GetImagePath(1, 0));
			Assert.Null(Comic.GetImagePath(1, 1));

			// The callback sees the episode it is told of as the current one.
			Assert.Equal("0 0 0", Move(Comic.Goto, 1));
			Assert.False(Comic.Episodes[new EpisodeKey(0, 1)].IsLoaded); // the episode left is cleared
			Assert.Equal("1 1 0", Move((episode, callback) => Comic.MoveNextEpisode(callback), 0));
			Assert.Equal("0 0 1", Move((episode, callback) => Comic.MovePrivousEpisode(callback), 0));
			Assert.Equal("-1 0 1", Move(Comic.Goto, 3));
		}

		private static string Move(Action<int, Action<int>> move, int episode)
		{
			string moved = null;
			move(episode, index => moved = string.Format("{0} {1} {2}", index, Comic.CurrentEpisodeIndex, Comic.CurrentImageIndex));
			// Move waits up to 20 s for the callback, so a move that never calls back fails here.
			Assert.True(ReaderFixture.WaitFor(() => moved != null));
			return moved;
		}

		[Fact]
		public void DownloadsNextEpisodeAndRefreshesCurrentOne()
		{
			_fixture.Open(0);
			var episodes = new List<string>();
			var images = new List<string>();
			Action<int, int, string, int> onEpisode = (comic, episode, name, status) => episodes.Add(string.Format("{0} {1} {2} {3}", comic, episode, name, status));
			Action<int, int> onImage = (episode, image) => images.Add(episode + " " + image);
			Comic.EpisodeDataRefresh += onEpisode;
			Comic.ImageDataRefresh += onImage;
			try
			{
				Comic.ResetCurrentEpisode(1, 0);
				// From episode 1 the next one is episode 2, folder "03". It reports two refreshes,
				// with statuses 0 and then 2.
				Comic.DownloadNextEpisode();
				Assert.True(ReaderFixture.WaitFor(() => episodes.Count == 2));
				Assert.Equal(new[] { "0 2 03 0", "0 2 03 2" }, episodes);
				EpisodeData downloaded = Comic.Episodes[new EpisodeKey(0, 2)];
				Assert.True(downloaded.IsDownloaded && !downloaded.IsDownloading);
				Assert.Equal(2, downloaded.Images.Count);
				// Episode 2 was not current while it downloaded, so no page events reached the UI.
				Assert.Empty(images);

				// Pages reach the UI only for the current episode.
				Comic.ResetCurrentEpisode(2, 0);
				_fixture.Downloader.DownloadEpisode(0, 2);
				// Checked without waiting, so the page events have to arrive before
				// DownloadEpisode returns.
				Assert.Equal(new[] { "2 0", "2 1" }, images);
			}
			finally
			{
				Comic.EpisodeDataRefresh -= onEpisode;
				Comic.ImageDataRefresh -= onImage;
			}
		}

		[Fact]
		public void DownloaderSwitchesComicAndAsksForCurrentEpisode()
		{
			_fixture.Open(0);
			// The new read position is set before the switch; the library is kept as comic 0 left
			// it.
			_fixture.Downloader.SendComicReadInfo(1, SectionId.Local, 1, 0);
			Assert.Equal("1 1 0 True", _fixture.Open(1, false));
			Assert.Equal("Beta", Comic.Name);
			Assert.Equal(1, _fixture.Downloader.GetCurrentEpisodeIndex(1));
			Assert.Equal(-1, _fixture.Downloader.GetCurrentEpisodeIndex(0));
		}

		[Fact]
		public void ScoresGoToDownloaderAndStarCountResetComesBack()
		{
			var resets = new List<string>();
			// Each score goes out to the downloader and comes back as a star-count reset on the UI
			// thread.
			Comic.OnComicStarCountReset((comic, count) => resets.Add(string.Format("{0} {1} {2}", comic, count, Thread.CurrentThread == _fixture.Engine.UIThread)));
			Comic.SetScoreStarCount(1, 3);
			Assert.True(ReaderFixture.WaitFor(() => resets.Count == 1));
			Comic.SetScoreStarCount(1, 4);
			Assert.True(ReaderFixture.WaitFor(() => resets.Count == 2));
			Assert.Equal(new[] { "1 3 True", "1 4 True" }, resets);

			string score = null;
			int stars = 0;
			Comic.GetAverageScore(1, answer => score = answer);
			Comic.GetScoreStarCount(1, answer => stars = answer);
			// 0 stands for "not answered yet", since no reset above carried it.
			Assert.True(ReaderFixture.WaitFor(() => score != null && stars != 0));
			// 3.5 matches the mean of the two scores sent, 3 and 4.
			Assert.Equal("3.5", score);
			Assert.Equal(4, stars);
		}

		[Fact]
		public void DockReaderAndGotoDownloaderReachDownloader()
		{
			HostApplication.DockReader(new IntPtr(42));
			HostApplication.GotoDownloader();
			// Show is checked at once, while the dock message is polled for.
			Assert.Contains("Show", _fixture.Output.ToString());
			Assert.True(ReaderFixture.WaitFor(() => _fixture.Output.ToString().Contains("DockReader 42")));
		}

		[Fact]
		public void SettingsAndBookmarksAreSavedPerComic()
		{
			// Comic 7 gets zoom type 2 at 1.5. The second bookmark at 1/2 replaces the first, and
			// the one at 2/3 is removed again.
			ComicPropertyManager.SetScale(7, 2, 1.5);
			ComicPropertyManager.AddBookmark(7, Bookmark(1, 2, "09:00"));
			ComicPropertyManager.AddBookmark(7, Bookmark(0, 0, "09:01"));
			ComicPropertyManager.AddBookmark(7, Bookmark(2, 3, "09:02"));
			ComicPropertyManager.AddBookmark(7, Bookmark(1, 2, "09:03"));
			ComicPropertyManager.RemoveBookmark(7, 2, 3);

			// Written on a pool thread; read back from 7.crp once the cache holds another comic.
			const string expected = "7 2 1.5: 0/0 09:01, 1/2 09:03";
			string saved = null;
			// Repeats until the file written on the pool thread reads back as expected, or 20 s
			// pass. The assert below reports the last reading.
			ReaderFixture.WaitFor(() =>
			{
				ComicPropertyManager.GetComicProperty(8);
				ComicProperty property = ComicPropertyManager.GetComicProperty(7);
				saved = property == null ? null : string.Format("{0} {1} {2}: {3}", property.ComicID, property.ZoomType, property.ZoomValue,
					string.Join(", ", (property.Bookmarks ?? new List<ComicBookMarkItem>()).Select(item => string.Format("{0}/{1} {2}", item.EpisodeIndex, item.ImageIndex, item.Time))));
				return saved == expected;
			});
			Assert.Equal(expected, saved);
			Assert.True(File.Exists(Path.Combine(PropertyLoader.ComicReaderPropertyPath, "7.crp")));
		}

		private static ComicBookMarkItem Bookmark(int episode, int image, string time)
		{
			// The date is the same everywhere, so only Time tells bookmarks apart.
			return new ComicBookMarkItem { EpisodeIndex = episode, ImageIndex = image, Date = "2024-01-01", Time = time };
		}

		[Fact]
		public void PagingPatternStrings()
		{
			// Parsing is case-sensitive: "Left2Right" is not recognized and gives Never, and 5,
			// which no name matches, prints as "never".
			Assert.Equal(PagingPattern.Right2left, "right2left".ConvertToPagingPattern());
			Assert.Equal(PagingPattern.Never, "Left2Right".ConvertToPagingPattern());
			Assert.Equal("left2right", PagingPattern.Left2right.ToPagingPatternString());
			Assert.Equal("never", ((PagingPattern)5).ToPagingPatternString());
		}
	}

	/// <summary>
	/// Quit ends the process, so the sample (comic -1) is opened and quit by examples/ReaderExample,
	/// run as a process.
	/// </summary>
	public sealed class ReaderExampleTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "ReaderExampleTests." + Guid.NewGuid().ToString("N"));

		[Fact]
		public void OpensSampleMovesBookmarksAndQuits()
		{
			Directory.CreateDirectory(_root);
			// CodeBase: the test runner may shadow-copy the assemblies.
			var exe = new Uri(typeof(ReaderExample.Program).Assembly.CodeBase).LocalPath;
			// Comic -1 and the settings folder are the example's arguments, quoted for paths with
			// spaces.
			var start = new ProcessStartInfo("mono", string.Format("\"{0}\" -1 \"{1}\"", exe, Path.Combine(_root, "settings")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
			};
			var output = new StringBuilder();
			using (var process = Process.Start(start))
			{
				// Output lines arrive on pool threads, hence the lock; the final event's null Data
				// appends an empty line.
				process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
				process.BeginOutputReadLine();
				// After 30 s the process is killed. The second wait then waits for the exit and
				// lets redirected output finish.
				if (!process.WaitForExit(30000)) { process.Kill(); }
				process.WaitForExit();
				// On failure the assert message shows everything the example printed.
				Assert.True(0 == process.ExitCode, output.ToString());
			}
			Assert.Contains(": 3 episodes, at episode 1 page 0", output.ToString());
			Assert.Contains("Moved: -1 ", output.ToString());
			Assert.Contains("-1.crp: 1", output.ToString());
		}

		public void Dispose()
		{
			// Each test gets its own instance, so this removes the folder of the test just run.
			if (Directory.Exists(_root)) { Directory.Delete(_root, true); }
		}
	}
}
