/*
 * Holds one comic's episode list and reading position, and keeps them in step with the download
 * service over WCF. Init hooks the reader channel callbacks and then fills the data, either from a
 * built-in local sample when the comic index is -1 or from a query to the service. Episode moves
 * run on thread-pool threads: each loads the target episode, switches the current episode and
 * reports back on the UI thread through HostApplication.Invoke. Callbacks pushed by the service
 * are filtered against the current comic and episode before they raise events on the UI thread.
 * Filling always runs name, then episodes, then read position, because the position indexes into
 * the newly built collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IxbeVo.Api.WCF;
using WelreZa.Utilities;
using ComicReader.Core.Communication.WCF;
using ComicReader.Core.Keys;
using ComicReader.Core.Manager;

namespace ComicReader.Core.Data
{
    public class ComicData
    {
        /// <summary>
        /// -1 selects the local sample in Init; any other value is the comic id sent to the service
        /// and used in every EpisodeKey built here.
        /// </summary>
        private int _index;
        private int _currentEpisodeIndex;
        private string _name;
        private EpisodeDataCollection _episodes;

        /// <summary>
        /// Set through OnLoadError and called when a fill throws; it stays null until a caller sets
        /// it.
        /// </summary>
        private Action _error;

        /// <summary>
        /// Raised on the UI thread after the downloader switches comics, with the new comic index,
        /// current episode and image index.
        /// </summary>
        public event Action<int, int, int> Reset;

        /// <summary>
        /// Raised on the UI thread with episode and image index, only for the current comic's
        /// current episode.
        /// </summary>
        public event Action<int, int> ImageDataRefresh;

        /// <summary>
        /// Carries comic index, episode index, episode name and the EpisodeStatus value cast to
        /// int.
        /// </summary>
        public event Action<int, int, string, int> EpisodeDataRefresh;

        /// <summary>
        /// Locked on every access because it is written by Fill from a WCF callback and read by
        /// calls on other threads.
        /// </summary>
        private int SectionID
        {
            get { 
                lock(locker) return _sectionId; 
            }
            set
            {
                lock (locker) _sectionId = value;
            }
        }
        private int _sectionId = WelreZa.Configuration.Enum.SectionId.Local;

        private object locker= new object();

        public ComicData(int comicIndex, int sectionId, string comicName)
        {
            _name = comicName;
            _index = comicIndex;
            SectionID = sectionId;
        }

        /// <summary>
        /// The channel handlers are set before the channel is opened and before any fill. The ready
        /// callback runs on the UI thread once the data is in.
        /// </summary>
        public void Init(Action ready)
        {
            WcfCommunicationManager.WithReaderChannel(r =>
            {
                r.ResetComicIndex = OnComicIndexReset;
                r.RefreshImageData = OnImageDataRefresh;
                r.RefreshEpisodeData = OnEpisodeDataRefresh;
                r.GetCurrentEpisodeIndex = OnHintComicCurrentEpisodeIndex;
            }).Open();
            if (_index == -1)
            {
                FillFromLocal(ready);
             
            }
            else
            {
                // Switched on only for remote comics, before the first query goes through
                // DownloadClient.
                WcfCommunicationManager.DownloadClient.EnableDownloadChannel = true;
                FillFromRemote(ready);
            }
        }

        internal WCFCommunicationManager WcfCommunicationManager
        {
            get { return WCFCommunicationManager.Instance; }
        }

        public int Index
        {
            get { return _index; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int CurrentEpisodeIndex
        {
            get { return _currentEpisodeIndex; }
            // Clears the episode being left before it loads the new one, and does nothing when the
            // index is unchanged. Both episodes are looked up under the current _index.
            private set
            {
                if (value != _currentEpisodeIndex)
                {
                    EpisodeData previousEpisode = Episodes[new EpisodeKey(_index, _currentEpisodeIndex)];
                    previousEpisode.Clear();

                    _currentEpisodeIndex = value;
                    EpisodeData currentEpisode = Episodes[new EpisodeKey(_index, _currentEpisodeIndex)];
                    currentEpisode.Load();
                }
            }
        }

        public EpisodeDataCollection Episodes
        {
            get { return _episodes; }
        }

        /// <summary>
        /// newIndex is 1-based: Goto(3) loads episode index 2 and opens it at image 0. The wait and
        /// the load run on a pool thread, and the callback runs on the UI thread.
        /// </summary>
        public void Goto(int newIndex, Action<int> callback)
        {
            ThreadPool.QueueUserWorkItem(
                delegate
                    {
                        Thread.Sleep(500);
                        int newEpisodeIndex = newIndex - 1;
                        EpisodeData newEpisode = _episodes[new EpisodeKey(_index, newEpisodeIndex)];
                        newEpisode.Load();
                        // An episode with no images reports -1, and the current episode stays as
                        // it was.
                        if (newEpisode.Images.Count > 0)
                        {
                            newEpisode.CurrentImageIndex = 0;
                            // Set through the property so the previous episode is cleared. The
                            // image index is set first, so the new episode is already at its first
                            // page.
                            CurrentEpisodeIndex = newEpisodeIndex;
                            HostApplication.Invoke(() => callback(newEpisodeIndex));
                        }
                        else
                        {
                            HostApplication.Invoke(() => callback(-1));
                        }
                    });
        }

        /// <summary>
        /// At the last episode, e.g. current 2 of 3, it returns without calling the callback at
        /// all. Otherwise it opens the next episode at image 0.
        /// </summary>
        public void MoveNextEpisode(Action<int> callback)
        {
            ThreadPool.QueueUserWorkItem(
                delegate
                {
                    if (_currentEpisodeIndex >= _episodes.Count - 1)
                    {
                        return;
                    }
                    Thread.Sleep(500);
                    int newEpisodeIndex = _currentEpisodeIndex + 1;
                    EpisodeData newEpisode = _episodes[new EpisodeKey(_index, newEpisodeIndex)];
                    newEpisode.Load();
                    if (newEpisode.Images.Count > 0)
                    {
                        newEpisode.CurrentImageIndex = 0;
                        CurrentEpisodeIndex = newEpisodeIndex;
                        HostApplication.Invoke(() => callback(newEpisodeIndex));
                    }
                    else
                    {
                        HostApplication.Invoke(() => callback(-1));
                    }
                });
        }

        /// <summary>
        /// At episode 0 it returns without calling the callback. It waits 1000 ms, twice as long as
        /// the forward move.
        /// </summary>
        public void MovePrivousEpisode(Action<int> callback)
        {
            ThreadPool.QueueUserWorkItem(
                delegate
                {
                    if (_currentEpisodeIndex <= 0)
                    {
                        return;
                    }
                    Thread.Sleep(1000);
                    int newEpisodeIndex = _currentEpisodeIndex - 1;
                    EpisodeData newEpisode = _episodes[new EpisodeKey(_index, newEpisodeIndex)];
                    newEpisode.Load();
                    if (newEpisode.Images.Count > 0)
                    {
                        // Going backwards opens the episode at its last page, so reading continues
                        // from the end; 18 images give index 17.
                        newEpisode.CurrentImageIndex = newEpisode.Images.Count - 1;
                        CurrentEpisodeIndex = newEpisodeIndex;
                        HostApplication.Invoke(() => callback(newEpisodeIndex));
                    }
                    else
                    {
                        HostApplication.Invoke(() => callback(-1));
                    }
                });
        }

        public void DownloadNextEpisode()
        {
            // Progress for this download comes back through OnEpisodeDataRefresh, which updates
            // IsDownloading and IsDownloaded.
            int index = _currentEpisodeIndex + 1;
            EpisodeData episode = Episodes[new EpisodeKey(_index, index)];
            // Marked as downloading before the request, so a quick refresh that ends the download
            // is not overwritten.
            episode.IsDownloading = true;
            WcfCommunicationManager.DownloadClient.DownloadEpisodeAsync(_index, index);
        }

        /// <summary>
        /// Requests the episode before the current one, marking it as downloading first in the same
        /// way as DownloadNextEpisode.
        /// </summary>
        public void DownloadPrivousEpisode()
        {
            int index = _currentEpisodeIndex - 1;
            EpisodeData episode = Episodes[new EpisodeKey(_index, index)];
            episode.IsDownloading = true;
            WcfCommunicationManager.DownloadClient.DownloadEpisodeAsync(_index, index);
        }

        public void ResetCurrentEpisode(int episodeIndex, int imageIndex)
        {
            // Assigned to the field, not the property, so the episode being left is not cleared.
            _currentEpisodeIndex = episodeIndex;
            EpisodeData episodeData = Episodes[new EpisodeKey(_index, _currentEpisodeIndex)];

            // Sends the new position to the download service before the episode is loaded locally.
            WcfCommunicationManager.DownloadClient.SendComicReadInfoAsync(_index, SectionID, _currentEpisodeIndex, imageIndex);

            // The null check lets the position be reported even when the collection returns no
            // episode for the index.
            if (episodeData != null)
            {
                episodeData.Load();
                episodeData.CurrentImageIndex = imageIndex;
            }
        }

        /// <summary>
        /// Uses the comicIndex argument rather than _index, so it can ask about any comic. The
        /// query callback is passed straight through to the client.
        /// </summary>
        public void GetAverageScore(int comicIndex, Action<string> query)
        {
            WcfCommunicationManager.DownloadClient.QueryComicScoreAsync(comicIndex, query);
        }

        public void GetScoreStarCount(int comicIndex, Action<int> query)
        {
            WcfCommunicationManager.DownloadClient.QueryComicStarCountAsync(comicIndex, query);
        }

        public void SetScoreStarCount(int comicIndex, int count)
        {
            WcfCommunicationManager.DownloadClient.SendComicStarCountAsync(comicIndex, count);
        }

        private void FillFromLocal(Action ready)
        {
            try
            {
                // Sample data: three episodes from fixed local folders, opened at episode 1, image
                // 0. Any exception goes to _error instead of ready.
                FillComicName("火影忍者");
                var episodeInfo = new List<EpisodeReadInfo>
                                      {
                                          new EpisodeReadInfo(0, 10, @"C:\Comics\火影忍者",true){Index = 0},
                                          new EpisodeReadInfo(1, 18, @"C:\Comics\火影忍者[可可漫画]\629_629集",true){Index = 1},
                                          new EpisodeReadInfo(2, 100, @"C:\Comics\火影忍者[动漫屋]\006_第6卷",true){Index = 2},
                                      };
                FillEpisodeData(episodeInfo);
                // Episode 1 is the second entry in the list above, with 18 images.
                FillReadInfo(1, 0);
                HostApplication.Invoke(() => ActionExtension.Call(ready));               
            }
            catch (Exception)
            {
                ActionExtension.Call(_error);
            }
        }

        private void FillFromRemote(Action ready)
        {
            try
            {
                // The outer try covers only sending the query. The reply is handled later in the
                // callback, so it has its own try.
                WcfCommunicationManager.DownloadClient.QueryComicReadInfoAsync(_index, SectionID,
                (ComicReadInfo comicReadInfo) =>
                {
                    try
                    {
                        FillComicName(comicReadInfo.ComicName);
                        FillEpisodeData(comicReadInfo.EpisodeInfos);
                        FillReadInfo(comicReadInfo.CurrentEpisodeIndex, comicReadInfo.CurrentImageIndex);
                        HostApplication.Invoke(() =>
                        {
                            ActionExtension.Call(ready);
                        });
                    }
                    catch (Exception)
                    {
                        ActionExtension.Call(_error);
                    }
                });
            }
            catch (Exception)
            {
                ActionExtension.Call(_error);
            }
        }

        /// <summary>
        /// Triggered by the downloader switching comics. It replaces index, section and episodes,
        /// then raises Reset, and has no error handling. The index changes with the episodes, when
        /// the reply arrives, so refreshes before it are still matched against the old comic.
        /// </summary>
        private void Fill(int comicIndex, int sectionId)
        {
            SectionID = sectionId;
            WcfCommunicationManager.DownloadClient.QueryComicReadInfoAsync(comicIndex, SectionID,
               (ComicReadInfo comicReadInfo) =>
               {
                   // Set before FillEpisodeData and FillReadInfo, because both build keys from
                   // _index.
                   _index = comicIndex;
                   FillComicName(comicReadInfo.ComicName);
                   FillEpisodeData(comicReadInfo.EpisodeInfos);
                   FillReadInfo(comicReadInfo.CurrentEpisodeIndex, comicReadInfo.CurrentImageIndex);
                   HostApplication.Invoke(() => ActionExtension.Call(Reset, _index, _currentEpisodeIndex,
                       comicReadInfo.CurrentImageIndex));
               });
        }

        private void FillComicName(string comicName)
        {
            _name = comicName;
        }

        private void FillEpisodeData(IEnumerable<EpisodeReadInfo> info)
        {
            // The old collection is cleared before it is replaced, so switching comics releases
            // the previous episodes first.
            if (_episodes != null)
            {
                _episodes.Clear();
            }
            _episodes = new EpisodeDataCollection(_index, info);
        }

        private void FillReadInfo(int currentEpisodeIndex, int currentImageIndex)
        {
            // Written to the field directly, so nothing is cleared. The episode is loaded before
            // its image index is set.
            _currentEpisodeIndex = currentEpisodeIndex;
            EpisodeData currentEpisode = _episodes[new EpisodeKey(_index, _currentEpisodeIndex)];
            currentEpisode.Load();
            currentEpisode.CurrentImageIndex = currentImageIndex;
        }

        private void OnImageDataRefresh(int comicIndex, int episodeIndex, int imageIndex)
        {
            // Refreshes for another comic or another episode are dropped here, before anything is
            // marshaled to the UI thread.
            if (comicIndex != _index) return;
            if (episodeIndex != _currentEpisodeIndex) return;
            HostApplication.Invoke(() =>
                                       {
                                           if (ImageDataRefresh != null) ImageDataRefresh(episodeIndex, imageIndex);
                                       });
        }

        private void OnEpisodeDataRefresh(EpisodeDownloadInfo info)
        {
            // Only the comic is checked: a refresh for any episode of this comic updates that
            // episode, not just the current one.
            if (info.ComicIndex != _index)
                return;
            EpisodeData episode = Episodes[new EpisodeKey(info.ComicIndex, info.EpisodeIndex)];
            episode.ImageCount = info.ImageCount;
            episode.Reload();
            episode.IsDownloaded = info.Downloaded;
            // Both flags are derived from Downloaded: false gives IsDownloaded false and
            // IsDownloading true.
            episode.IsDownloading = !info.Downloaded;
            // Captured as an int before Invoke, so the UI-thread handler gets a plain number.
            int statusValue = (int)info.Status;
            HostApplication.Invoke(() =>
                                       {
                                           if (EpisodeDataRefresh != null)
                                               EpisodeDataRefresh(info.ComicIndex, info.EpisodeIndex, episode.Name,
                                                                  statusValue);
                                       });
        }

        private void OnComicIndexReset(int comicIndex, int sectionId)
        {
            Fill(comicIndex, sectionId);
        }

        public Tuple<string, int, int, int> GetImagePath(int episodeIndex, int imageIndex)
        {
            // Works for any episode of the current comic, not only the current one.
            EpisodeData episode = Episodes[new EpisodeKey(_index, episodeIndex)];
            return episode.GetImageInfo(imageIndex);
        }

        public int CurrentImageIndex
        {
            get
            {
                // Reads the position kept by the current episode; ComicData keeps no image index
                // of its own.
                EpisodeData episode = _episodes[new EpisodeKey(_index, _currentEpisodeIndex)];
                return episode.CurrentImageIndex;
            }
        }

        public void OnLoadError(Action callback)
        {
            // Holds a single callback; a later call replaces the earlier one.
            _error = callback;
        }

        /// <summary>
        /// Answers the service's request for this comic's current episode, and returns -1 when the
        /// request is for another comic.
        /// </summary>
        public int OnHintComicCurrentEpisodeIndex(int comicIndex)
        {
            if (comicIndex != _index)
                return -1;
            return _currentEpisodeIndex;
        }

        public void OnComicStarCountReset(Action<int,int> callback)
        {
            // Replaces the channel's star-count handler and forwards each reset to the callback on
            // the UI thread.
            WcfCommunicationManager.WithReaderChannel(r=>
            {
                r.ResetComicStarCount = (comicIndex, count) =>
                {
                    HostApplication.Invoke(() => callback(comicIndex, count));
                };
            });
        }

        internal void Close(Action done)
        {
            // done is handed to the communication manager and is called when it finishes closing.
            WcfCommunicationManager.Close(done);
        }
    }
}
