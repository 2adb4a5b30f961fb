// Stand-in for the downloader program that ComicReader.Core talks to. Comic n is the folder at
// position n (from 0, by name) of the source folder, the downloader's remote side; its episodes are
// its subfolders and their pages the image files in them. An episode is downloaded when the folder
// <library folder>\<comic>\<episode> exists. Started as
// `mono Downloader.exe <library folder> <source folder>`; typed lines: `open <comic> <section>` asks
// the reader to switch comic, `current <comic>` asks the reader for its current episode, `quit` (or
// the end of the input) exits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeVo.Api.WCF;
using IxbeVo.IO;

namespace DownloaderStandIn
{
	/// <summary>
	/// The downloader side, usable in-process: Start opens the channel, Stop closes it.
	/// </summary>
	public sealed class StandInDownloader
	{
		private readonly object _locker = new object();
		private readonly TextWriter _output;
		private readonly ReaderChannelClient _readerChannelClient = new ReaderChannelClient();
		private readonly Dictionary<int, Tuple<int, int>> _positions = new Dictionary<int, Tuple<int, int>>();
		private readonly Dictionary<int, List<int>> _starCounts = new Dictionary<int, List<int>>();
		private DownChannelService _service;

		public StandInDownloader(string library, string source, TextWriter output)
		{
			Library = Path.GetFullPath(library);
			Source = Path.GetFullPath(source);
			_output = TextWriter.Synchronized(output);
		}

		public string Library { get; private set; }

		public string Source { get; private set; }

		public void Print(string line)
		{
			_output.WriteLine(line);
			_output.Flush();
		}

		/// <summary>
		/// Returns once the channel is open.
		/// </summary>
		public void Start()
		{
			_service = new DownChannelService(this);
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
		/// The episodes from disk (their folders in the library), the position from the last
		/// SendComicReadInfo (episode 0, page 0 before any).
		/// </summary>
		public ComicReadInfo FetchComicReadInfo(int comicIndex, int sectionId)
		{
			string comicFolder = ComicFolder(comicIndex);
			var episodeInfos = Subfolders(comicFolder).Select((episodeFolder, index) =>
			{
				string libraryFolder = LibraryFolder(comicFolder, episodeFolder);
				return new EpisodeReadInfo(index, PageFiles(episodeFolder).Length, libraryFolder, Directory.Exists(libraryFolder));
			}).ToList();
			Tuple<int, int> position;
			lock (_locker)
			{
				if (!_positions.TryGetValue(comicIndex, out position))
				{
					position = Tuple.Create(0, 0);
				}
			}
			var info = new ComicReadInfo(Path.GetFileName(comicFolder), position.Item1, position.Item2, episodeInfos);
			Print(string.Format("FetchComicReadInfo {0} {1}: {2}, {3} episodes, episode {4} page {5}", comicIndex, sectionId, info.ComicName, episodeInfos.Count, position.Item1, position.Item2));
			return info;
		}

		public void SendComicReadInfo(int comicIndex, int sectionId, int episodeIndex, int imageIndex)
		{
			lock (_locker)
			{
				_positions[comicIndex] = Tuple.Create(episodeIndex, imageIndex);
			}
			Print(string.Format("SendComicReadInfo {0} {1}: episode {2} page {3}", comicIndex, sectionId, episodeIndex, imageIndex));
		}

		/// <summary>
		/// Copies the episode's pages from the source into the library one by one, telling the reader
		/// of each page, with RefreshEpisode Start before and Done after.
		/// </summary>
		public void DownloadEpisode(int comicIndex, int episodeIndex)
		{
			string comicFolder = ComicFolder(comicIndex);
			string episodeFolder = Subfolders(comicFolder)[episodeIndex];
			string[] pages = PageFiles(episodeFolder);
			string libraryFolder = LibraryFolder(comicFolder, episodeFolder);
			Print(string.Format("DownloadEpisode {0} {1}: {2} pages to {3}", comicIndex, episodeIndex, pages.Length, libraryFolder));
			RefreshEpisode(comicIndex, episodeIndex, pages.Length, EpisodeStatus.Start);
			Directory.CreateDirectory(libraryFolder);
			for (int i = 0; i < pages.Length; i++)
			{
				File.Copy(pages[i], Path.Combine(libraryFolder, Path.GetFileName(pages[i])), true);
				int imageIndex = i;
				_readerChannelClient.Query(reader => reader.RefreshImage(comicIndex, episodeIndex, imageIndex), PrintError("RefreshImage"));
			}
			RefreshEpisode(comicIndex, episodeIndex, pages.Length, EpisodeStatus.Done);
		}

		/// <summary>
		/// The mean of the star counts sent for the comic, "0.0" before any.
		/// </summary>
		public string GetComicScore(int comicIndex)
		{
			lock (_locker)
			{
				List<int> counts;
				double score = _starCounts.TryGetValue(comicIndex, out counts) ? counts.Average() : 0;
				return score.ToString("0.0", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The last star count sent for the comic, 0 before any.
		/// </summary>
		public int GetComicScoreStarCount(int comicIndex)
		{
			lock (_locker)
			{
				List<int> counts;
				return _starCounts.TryGetValue(comicIndex, out counts) ? counts.Last() : 0;
			}
		}

		public void SendComicScoreStarCount(int comicIndex, int count)
		{
			lock (_locker)
			{
				if (!_starCounts.ContainsKey(comicIndex))
				{
					_starCounts[comicIndex] = new List<int>();
				}
				_starCounts[comicIndex].Add(count);
			}
			Print(string.Format("SendComicScoreStarCount {0}: {1}", comicIndex, count));
			_readerChannelClient.Query(reader => reader.ResetComicStarCount(comicIndex, count), PrintError("ResetComicStarCount"));
		}

		/// <summary>
		/// Asks the reader to switch to the comic.
		/// </summary>
		public void OpenComic(int comicIndex, int sectionId)
		{
			_readerChannelClient.Query(reader =>
			{
				reader.ResetComicIndex(comicIndex, sectionId);
				Print(string.Format("ResetComicIndex {0} {1}: done", comicIndex, sectionId));
			}, PrintError("ResetComicIndex"));
		}

		/// <summary>
		/// Asks the reader for its current episode of the comic; null when the reader cannot be
		/// reached.
		/// </summary>
		public int? GetCurrentEpisodeIndex(int comicIndex)
		{
			int? episodeIndex = null;
			_readerChannelClient.Query(reader =>
			{
				episodeIndex = reader.GetCurrentEpisodeIndex(comicIndex);
				Print(string.Format("GetCurrentEpisodeIndex {0}: {1}", comicIndex, episodeIndex));
			}, PrintError("GetCurrentEpisodeIndex"));
			return episodeIndex;
		}

		private void RefreshEpisode(int comicIndex, int episodeIndex, int imageCount, EpisodeStatus status)
		{
			var info = new EpisodeDownloadInfo
			{
				ComicIndex = comicIndex,
				EpisodeIndex = episodeIndex,
				ImageCount = imageCount,
				Downloaded = status == EpisodeStatus.Done,
				Status = status,
			};
			_readerChannelClient.Query(reader => reader.RefreshEpisode(info), PrintError("RefreshEpisode"));
		}

		private Action<Exception> PrintError(string call)
		{
			return error => Print(call + " failed: " + error.Message);
		}

		private string ComicFolder(int comicIndex)
		{
			return Subfolders(Source)[comicIndex];
		}

		private string LibraryFolder(string comicFolder, string episodeFolder)
		{
			return Path.Combine(Library, Path.GetFileName(comicFolder), Path.GetFileName(episodeFolder));
		}

		private static string[] Subfolders(string folder)
		{
			return Directory.GetDirectories(folder).OrderBy(item => item, StringComparer.Ordinal).ToArray();
		}

		private static string[] PageFiles(string episodeFolder)
		{
			return DirectoryEx.EnumerateImageFiles(episodeFolder).Select(item => item.Path).OrderBy(item => item, StringComparer.Ordinal).ToArray();
		}

		private static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed > TimeSpan.FromSeconds(30))
				{
					throw new TimeoutException("The downloader channel did not change state.");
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
				Console.Error.WriteLine("usage: mono Downloader.exe <library folder> <source folder>");
				return 1;
			}
			var downloader = new StandInDownloader(args[0], args[1], Console.Out);
			downloader.Start();
			downloader.Print(string.Format("Downloader: library {0}, source {1}: channel open", downloader.Library, downloader.Source));

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 3 && words[0] == "open")
				{
					downloader.OpenComic(int.Parse(words[1]), int.Parse(words[2]));
				}
				else if (words.Length == 2 && words[0] == "current")
				{
					downloader.GetCurrentEpisodeIndex(int.Parse(words[1]));
				}
				else if (words.Length == 1 && words[0] == "quit")
				{
					break;
				}
			}
			downloader.Stop();
			return 0;
		}
	}
}
