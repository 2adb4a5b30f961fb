using System;
using WelreZa.Utilities;
using ComicReader.Core.Data;
using ComicReader.Core.Interface;
using ComicReader.Core.Manager;

namespace ComicReader.Core
{
    /// <summary>
    /// Static entry point that holds the UI engine and the one ComicData, and routes UI-thread
    /// calls and download-client requests through them. Run must come first, because it sets both
    /// fields that every other member uses.
    /// </summary>
    public class HostApplication
    {
        private static IUIEngine _uiEngine;
        private static ComicData _comicData;

        /// <summary>
        /// Checked once when the class is first used, then kept current by the handler that Run
        /// attaches.
        /// </summary>
        public static bool IsNetworkAvailable = NetworkHelper.CheckNetworkAvaliableByDNS();

        public static void Quit()
        {
            // The process exits only when Close calls back with done.
            ComicData.Close(() => System.Environment.Exit(0));
        }

        public static void Run(IUIEngine uiEngine, int comicIndex, int sectionId, string comicName)
        {
            NetworkHelper.AvailabilityChanged += (sender, args) =>
            IsNetworkAvailable = args.IsAvailable;

            _uiEngine = uiEngine;
            _comicData = new ComicData(comicIndex, sectionId, comicName);
            // The ComicData is created before the engine runs, so UI code started by Run can
            // already call LoadData.
            _uiEngine.Run();
        }

        public static void Invoke(Action action)
        {
            _uiEngine.Invoke(action);
        }

        public static void LoadData(Action callback)
        {     
            _comicData.Init(callback);       
        }

        public static void DockReader(IntPtr reader)
        {
            _comicData.WcfCommunicationManager.DownloadClient.DockReaderAsync(reader);
        }

        public static void GotoDownloader()
        {
            _comicData.WcfCommunicationManager.DownloadClient.ShowDownloader();
        }

        public static ComicData ComicData
        {
            get { return _comicData; }
        }

        public static IUIEngine Engine
        {
            get { return _uiEngine; }
        }
    }
}
