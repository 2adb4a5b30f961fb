// Stand-in for the downloader program's side of the channels that ComicReader.Core talks to: the
// IDownChannel service at net.pipe://localhost/ixbevo.channel.downloader, and the client of the
// reader's IReaderChannel at net.pipe://localhost/ixbevo.channel.reader.
using System;
using System.ServiceModel;
using IxbeVo.Api.WCF;
using IxbeVo.Communication;

namespace DownloaderStandIn
{
	/// <summary>
	/// One instance per session, made by WCFInstanceProvider with the StandInDownloader as Dependency.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class DownChannel : IDownChannel, IWCFService<StandInDownloader>
	{
		public StandInDownloader Dependency { get; set; }

		public ComicReadInfo FetchComicReadInfo(int comicIndex, int sectionId)
		{
			return Dependency.FetchComicReadInfo(comicIndex, sectionId);
		}

		public void SendComicReadInfo(int comicIndex, int sectionId, int episodeIndex, int imageIndex)
		{
			Dependency.SendComicReadInfo(comicIndex, sectionId, episodeIndex, imageIndex);
		}

		public void DownloadEpisode(int comicIndex, int episodeIndex)
		{
			Dependency.DownloadEpisode(comicIndex, episodeIndex);
		}

		public string GetComicScore(int comicIndex)
		{
			return Dependency.GetComicScore(comicIndex);
		}

		public int GetComicScoreStarCount(int comicIndex)
		{
			return Dependency.GetComicScoreStarCount(comicIndex);
		}

		public void SendComicScoreStarCount(int comicIndex, int count)
		{
			Dependency.SendComicScoreStarCount(comicIndex, count);
		}

		public void DockReader(IntPtr reader)
		{
			Dependency.Print("DockReader " + reader);
		}

		public void Show()
		{
			Dependency.Print("Show");
		}
	}

	/// <summary>
	/// Hosts DownChannel at the address the reader's WelreZaChannelClient calls.
	/// </summary>
	public sealed class DownChannelService : WCFServiceBase<IDownChannel, DownChannel, StandInDownloader>
	{
		private readonly StandInDownloader _downloader;

		public DownChannelService(StandInDownloader downloader)
		{
			_downloader = downloader;
		}

		protected override string Url
		{
			get { return "net.pipe://localhost/ixbevo.channel.downloader"; }
		}

		protected override StandInDownloader Dependency
		{
			get { return _downloader; }
		}
	}

	/// <summary>
	/// Client of the reader's channel, hosted by ComicReader.Core's ComicReaderChannelService.
	/// </summary>
	public sealed class ReaderChannelClient : WCFClientBase<IReaderChannel>
	{
		protected override string Url
		{
			get { return "net.pipe://localhost/ixbevo.channel.reader"; }
		}
	}
}
