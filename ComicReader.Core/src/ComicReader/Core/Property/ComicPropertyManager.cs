/*
 * Keeps the properties of one comic at a time in a static cache. It loads them through
 * PropertyLoader and saves them back after each change. Every public method takes the same static
 * lock. SetProperty calls GetComicProperty while already holding it, which works because C# lock
 * is reentrant. The scale and bookmark helpers all go through SetProperty with a filter that
 * always passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IOPath = System.IO.Path;

namespace ComicReader.Core.Property
{
    public static class ComicPropertyManager
    {
        private static readonly object Locker = new object();
        private static int cacheComicIndex;
        private static ComicProperty propertyCache;

        /// <summary>
        /// Caller must hold Locker. Asking for a different comic drops the cache, so only the most
        /// recent comic stays cached.
        /// </summary>
        private static void TryGetComicProperty(int comicIndex, out ComicProperty crp)
        {
            if (comicIndex != cacheComicIndex)
            {
                propertyCache = null;
            }
            if (propertyCache != null)
            {
                crp = propertyCache;
                return;
            }
            crp = null;
        }

        public static ComicProperty GetComicProperty(int comicIndex)
        {
            lock (Locker)
            {
                ComicProperty crp;
                TryGetComicProperty(comicIndex, out crp);
                if (crp == null)
                {
                    // Cached even when null; a null cache makes the next call load from disk
                    // again.
                    crp = PropertyLoader.LoadProperty(comicIndex);
                    propertyCache = crp;
                    cacheComicIndex = comicIndex;
                }
                return crp;
            }
        }

        public static void SetProperty(int comicIndex, Func<ComicProperty, bool> filter,
                                             Action<ComicProperty> modifier)
        {
            lock (Locker)
            {
                // When nothing could be loaded, a new property object is made for the comic's
                // file, for example comic 42 maps to 42.crp in the property directory.
                var cp =
                    GetComicProperty(comicIndex) ??
                    new ComicProperty
                        {
                            ComicID = comicIndex,
                            FileFullName =
                                IOPath.Combine(PropertyLoader.ComicReaderPropertyPath,
                                               comicIndex.ToString(CultureInfo.InvariantCulture) + ".crp"),
                        };
                // The file name is reset on loaded objects too, so each save writes to this
                // comic's own file.
                cp.FileFullName =
                    IOPath.Combine(PropertyLoader.ComicReaderPropertyPath,
                                   comicIndex.ToString(CultureInfo.InvariantCulture) + ".crp");
                // When the filter rejects the object, nothing is changed, cached or saved.
                if (filter(cp))
                {
                    // Under the object's own lock, which a background save of it also takes.
                    lock (cp) modifier(cp);
                    // The cache is updated before saving, so if the save throws, the cache already
                    // holds the changed object.
                    propertyCache = cp;
                    cacheComicIndex = comicIndex;
                    PropertyLoader.SaveComicProperty(cp);
                }
            }
        }

        public static void SetScale(int comicIndex, int type, double value)
        {
            SetProperty(comicIndex, cp => true, cp =>
                                                    {
                                                        // Both zoom fields are overwritten together on every
                                                        // call.
                                                        cp.ZoomType = type;
                                                        cp.ZoomValue = value;
                                                    });
        }

        public static void AddBookmark(int comicIndex, ComicBookMarkItem bm)
        {
            SetProperty(comicIndex, crp => true, crp =>
                                                     {
                                                         if (crp.Bookmarks == null)
                                                         {
                                                             crp.Bookmarks = new List<ComicBookMarkItem> { bm };
                                                             return;
                                                         }
                                                         // An existing bookmark at the same episode and image
                                                         // only gets a new date and time, so no duplicate
                                                         // entry is added.
                                                         var item = crp.Bookmarks.FirstOrDefault(o => o.EpisodeIndex == bm.EpisodeIndex && o.ImageIndex == bm.ImageIndex);
                                                         if (item != null)
                                                         {
                                                             item.Date = bm.Date;
                                                             item.Time = bm.Time;
                                                         }
                                                         else
                                                         {
                                                             // New bookmarks go to the front: adding C to [A, B]
                                                             // gives [C, A, B].
                                                             var bms = new List<ComicBookMarkItem> { bm };
                                                             bms.AddRange(crp.Bookmarks);
                                                             crp.Bookmarks = bms;
                                                         }
                                                     });
        }

        public static void RemoveBookmark(int comicIndex, int episodeIndex, int imageIndex)
        {
            SetProperty(comicIndex, crp => true, crp =>
                                                     {
                                                         // Removes every match, not just the first. With no
                                                         // list, nothing changes, but SetProperty still
                                                         // saves.
                                                         if (crp.Bookmarks != null)
                                                             crp.Bookmarks.RemoveAll(
                                                                 o =>
                                                                 o.EpisodeIndex == episodeIndex &&
                                                                 o.ImageIndex == imageIndex);
                                                     });
        }
    }

}
