/*
 * Reads and writes serialized property objects to hidden files, sharing one lazily created
 * Serializer. Loads run synchronously and return null on any failure. Saves are queued to the
 * thread pool and swallow errors, so no caller learns whether a save finished. A save locks both
 * the object being saved and the shared file lock, so other code that locks the same object cannot
 * change it while it is encoded.
 */
using System;
using System.Threading;
using WelreZa.Configuration;
using WelreZa.Utilities;
using WelreZa.Versioning;

namespace ComicReader.Core.Property
{
    public class PropertiesManager
    {
        public static readonly PropertiesManager instance;

        /// <summary>
        /// Created on first access to Serializer, using its parameterless constructor.
        /// </summary>
        private static readonly Lazy<Serializer> serializer;

        /// <summary>
        /// Loads and background saves take turns on the files: under Mono a write that meets an
        /// open read empties the file before it fails.
        /// </summary>
        private static readonly object FileLocker = new object();

        public static PropertiesManager Instance
        {
            get { return instance; }
        }

        private PropertiesManager()
        {
        }

        static PropertiesManager()
        {
            instance = new PropertiesManager();
            serializer = new Lazy<Serializer>();
        }

        public static Serializer Serializer
        {
            get { return serializer.Value; }
        }

        public static T LoadProperty<T>(string fileName, string sign) where T : class, new()
        {
            // A null or empty name, an empty file, or a failed read or decode all give null.
            // Decode also receives the sign and Config.Version.
            if (string.IsNullOrEmpty(fileName))
                return null;
            lock (FileLocker)
            try
            {
                byte[] data = System.IO.File.ReadAllBytes(fileName);
                if (data.Length == 0)
                    return null;

                T result = Serializer.Decode<T>(data, sign, Config.Version);
                // The file is marked hidden again after each successful load.
                System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Hidden);
                return result;
            }
            catch
            {
                return null;
            }
        }

        public static void SaveProperty<T>(T prop, string fileName, string sign) where T : class, new()
        {
            // Returns at once; the write happens later on a pool thread, so two saves of one file
            // may run in either order.
            ThreadPool.QueueUserWorkItem(
                (o) =>
                    {
                        lock (prop)
                        lock (FileLocker)
                        {
                            try
                            {
                                if (fileName == null)
                                    return;
                                // A missing directory is created before the file is written.
                                string dir = System.IO.Path.GetDirectoryName(fileName) + "\\";
                                if (!System.IO.Directory.Exists(dir))
                                    System.IO.Directory.CreateDirectory(dir);
                                byte[] data = Serializer.Encode(prop, sign);
                                if (System.IO.File.Exists(fileName))
                                {
                                    // The hidden attribute is cleared first, because
                                    // File.WriteAllBytes fails on an existing hidden file under
                                    // Windows.
                                    System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                                }
                                System.IO.File.WriteAllBytes(fileName, data);
                                if (System.IO.File.Exists(fileName))
                                {
                                    System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Hidden);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    });
        }
    }
}
