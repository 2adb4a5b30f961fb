/*
 * WCF contract for the download side: fetching and reporting a comic's read position, downloading
 * episodes, reading and sending scores and star counts, docking the reader by handle, and showing
 * the downloader.
 */
using System;
using System.ServiceModel;

namespace IxbeVo.Api.WCF
{
    [ServiceContract(Namespace = "IxbeVo.Chanel")]
    public interface IDownChannel
    {
        [OperationContract]
        ComicReadInfo FetchComicReadInfo(int comicIndex, int sectionId);

        [OperationContract]
        void SendComicReadInfo(int comicIndex, int sectionId, int episodeIndex, int imageIndex);

        [OperationContract]
        void DownloadEpisode(int comicIndex, int episodeIndex);

        [OperationContract]
        string GetComicScore(int comicIndex);

        [OperationContract]
        int GetComicScoreStarCount(int comicIndex);

        [OperationContract]
        void SendComicScoreStarCount(int comicIndex, int count);
        
        /// <summary>
        /// The reader is passed as a native handle, which only means something to a process on the
        /// same machine.
        /// </summary>
        [OperationContract]
        void DockReader(IntPtr reader);

        [OperationContract]
        void Show();
    }
}
