/*
 * Talks to a local downloader process over a named pipe. It fetches a comic's reading info, asks
 * for episodes to be downloaded, sends reading position and star ratings, passes a reader window
 * handle and shows the downloader. Every method returns at once without touching the channel while
 * EnableDownloadChannel is false. The methods ending in Async go through QueryAsync and the others
 * through Query, both inherited from WCFClientBase. Results are handed to the caller's callback
 * from inside the channel delegate.
 */
using System;
using System.ServiceModel;
using IxbeVo.Api.WCF;
using IxbeVo.Communication;

namespace ComicReader.Core.Communication.WCF
{
    public class WelreZaChannelClient : WCFClientBase<IDownChannel>
    {
        protected override string Url
        {
            // net.pipe with localhost means only a process on the same machine can serve this
            // endpoint.
            get { return "net.pipe://localhost/ixbevo.channel.downloader"; }
        }

        /// <summary>
        /// Defaults to false, so no call reaches the downloader until a caller sets it to true.
        /// </summary>
        public bool EnableDownloadChannel { get; set; }

        /// <summary>
        /// 获取当前阅读漫画信息
        /// </summary>
        public void QueryComicReadInfoAsync(int comicIndex,int sectionId, Action<ComicReadInfo> query)
        {
            if (!EnableDownloadChannel) return;
            // When the flag is off, the callback is never called, so callers must not wait on it.
            QueryAsync(channel => query(channel.FetchComicReadInfo(comicIndex,sectionId)));
        }

        public void QueryComicReadInfo(int comicIndex, int sectionId,Action<ComicReadInfo> query)
        {
            if (!EnableDownloadChannel) return;
            // Same fetch as QueryComicReadInfoAsync, but through the blocking Query path.
            Query(channel => query(channel.FetchComicReadInfo(comicIndex, sectionId)));
        }

        public void DownloadEpisodeAsync(int comicIndex,int episodeIndex)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel => channel.DownloadEpisode(comicIndex,episodeIndex));
        }

        public void SendComicReadInfoAsync(int comicIndex,int sectionId, int episodeIndex,int imageIndex)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel=>channel.SendComicReadInfo(comicIndex,sectionId,episodeIndex,imageIndex));
        }

        public void QueryComicScoreAsync(int comicIndex, Action<string> query)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel => query(channel.GetComicScore(comicIndex)));
        }

        public void QueryComicStarCountAsync(int comicIndex,Action<int> query)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel=>query(channel.GetComicScoreStarCount(comicIndex)));
        }

        public void SendComicStarCountAsync(int comicIndex,int count)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel => channel.SendComicScoreStarCount(comicIndex,count));
        }

        public void DockReaderAsync(IntPtr reader)
        {
            if (!EnableDownloadChannel) return;
            QueryAsync(channel=>channel.DockReader(reader));
        }

        public void ShowDownloader()
        {
            if (!EnableDownloadChannel) return;
            // Uses the blocking Query path, unlike the other commands, so the caller waits for
            // Show to return.
            Query(channel => channel.Show());
        }
    }
}
