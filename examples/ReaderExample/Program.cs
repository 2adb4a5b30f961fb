using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ComicReader.Core;
using ComicReader.Core.Data;
using ComicReader.Core.Interface;
using ComicReader.Core.Keys;
using ComicReader.Core.Property;
using WelreZa.Configuration.Enum;

namespace ReaderExample
{
    /// <summary>
    /// Opens a comic through the downloader (comic index -1: the library's own sample), moves one
    /// episode, bookmarks the page it lands on, then quits.
    /// Usage: ReaderExample.exe &lt;comic index&gt; &lt;settings folder&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ReaderExample.exe <comic index> <settings folder>");
                return 1;
            }
            PropertyLoader.ComicReaderPropertyPath = Path.GetFullPath(args[1]);
            // The library reports no failure to reach the downloader: give up after 30 seconds.
            var noAnswer = new Timer(o =>
            {
                Console.WriteLine("No answer from the downloader.");
                Environment.Exit(2);
            }, null, 30000, Timeout.Infinite);
            var engine = new ConsoleUIEngine(() => HostApplication.LoadData(() =>
            {
                noAnswer.Dispose();
                OnReady();
            }));
            HostApplication.Run(engine, int.Parse(args[0]), SectionId.Local, "");
            return 0;
        }

        private static void OnReady()
        {
            ComicData comic = HostApplication.ComicData;
            Console.WriteLine("Opened {0}: {1} episodes, at episode {2} page {3}", comic.Name, comic.Episodes.Count, comic.CurrentEpisodeIndex, comic.CurrentImageIndex);
            Action<int> moved = episodeIndex =>
            {
                Console.WriteLine("Moved: {0} (-1 when that episode has no pages yet), now at episode {1} page {2}", episodeIndex, comic.CurrentEpisodeIndex, comic.CurrentImageIndex);
                AddBookmarkAndQuit(comic);
            };
            if (comic.CurrentEpisodeIndex < comic.Episodes.Count - 1)
                comic.MoveNextEpisode(moved);
            else
                comic.MovePrivousEpisode(moved);
        }

        private static void AddBookmarkAndQuit(ComicData comic)
        {
            var bookmark = new ComicBookMarkItem
            {
                EpisodeName = comic.Episodes[new EpisodeKey(comic.Index, comic.CurrentEpisodeIndex)].Name,
                EpisodeIndex = comic.CurrentEpisodeIndex,
                ImageIndex = comic.CurrentImageIndex,
                Date = DateTime.Now.ToString("yyyy-MM-dd"),
                Time = DateTime.Now.ToString("HH:mm:ss"),
            };
            ComicPropertyManager.AddBookmark(comic.Index, bookmark);
            // The settings are written on a pool thread: wait until the file holds the bookmark.
            ComicProperty saved;
            while ((saved = PropertyLoader.LoadProperty(comic.Index)) == null || saved.Bookmarks == null ||
                   !saved.Bookmarks.Exists(item => item.EpisodeIndex == bookmark.EpisodeIndex && item.ImageIndex == bookmark.ImageIndex && item.Time == bookmark.Time))
                Thread.Sleep(50);
            Console.WriteLine("Bookmarks in {0}: {1}", Path.Combine(PropertyLoader.ComicReaderPropertyPath, comic.Index + ".crp"), saved.Bookmarks.Count);
            HostApplication.Quit();
        }
    }

    /// <summary>
    /// The small UI engine a reader UI hands in: Run runs the UI loop on the calling thread,
    /// beginning with the start action; Invoke runs an action on that loop and waits for it.
    /// </summary>
    internal sealed class ConsoleUIEngine : IUIEngine
    {
        private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();
        private readonly Action _start;
        private Thread _uiThread;

        public ConsoleUIEngine(Action start)
        {
            _start = start;
        }

        public void Run()
        {
            _uiThread = Thread.CurrentThread;
            _start();
            foreach (Action action in _actions.GetConsumingEnumerable())
                action();
        }

        public void Invoke(Action action)
        {
            if (!InvokeRequired)
            {
                action();
                return;
            }
            var done = new ManualResetEventSlim();
            _actions.Add(() =>
            {
                try { action(); }
                finally { done.Set(); }
            });
            done.Wait();
        }

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != _uiThread; }
        }
    }
}
