/*
 * Loads and saves per-comic property files named after the comic index, e.g. comic 12 maps to
 * 12.crp under ComicReaderPropertyPath, tagged with the crcp sign.
 */
using System.IO;

namespace ComicReader.Core.Property
{
    public class PropertyLoader
    {
        public static readonly string COMICREADERPROPERTYSIGN = "crcp";

        private static readonly object Locker = new object();

        public static string ComicReaderPropertyPath = "C:/";

        public static ComicProperty LoadProperty(int comicIndex)
        {
            lock (Locker)
            {
                string comicPropertyName = string.Format("{0}.crp", comicIndex);
                string fileFullName = Path.Combine(ComicReaderPropertyPath, comicPropertyName);
                // A missing file gives null without reaching PropertiesManager.
                if (File.Exists(fileFullName))
                {
                    return PropertiesManager.LoadProperty<ComicProperty>(fileFullName, COMICREADERPROPERTYSIGN);
                }
                return null;
            }
        }

        public static void SaveComicProperty(ComicProperty prop)
        {
            // Saves to the path the property carries, not one built from ComicReaderPropertyPath,
            // and returns before the write happens.
            PropertiesManager.SaveProperty(prop, prop.FileFullName, COMICREADERPROPERTYSIGN);
        }
    }
}
