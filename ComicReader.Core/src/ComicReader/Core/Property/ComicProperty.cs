/*
 * Holds per-comic reader settings and bookmarks, written as JSON by Json.NET in opt-in mode. Each
 * class carries a ClassVersion tag paired with its own convertor. PropertyLoader reads and writes
 * ComicProperty, and bookmarks nest inside it as a list, so they are saved and loaded together
 * with their comic's settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WelreZa.Versioning;
using ComicReader.Core.Enum;

namespace ComicReader.Core.Property
{
    /// <summary>
    /// Only members marked with JsonProperty are written, so FileFullName never reaches the saved
    /// file and is set after loading.
    /// </summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    [ClassVersion("2.0.1.0", typeof(ComicPropertyVersionConvertor))]
    public sealed class ComicProperty
    {
        /// <summary>
        /// ComicID is a plain field rather than a property, yet the attribute still makes Json.NET
        /// include it.
        /// </summary>
        [JsonPropertyAttribute]
        public int ComicID;

        [JsonPropertyAttribute]
        public PagingPattern PagingPattern { get; set; }

        [JsonPropertyAttribute]
        public int ZoomType { get; set; }

        [JsonPropertyAttribute]
        public double ZoomValue { get; set; }

        /// <summary>
        /// There is no initializer, so this stays null until it is assigned or read from a file
        /// that contains it.
        /// </summary>
        [JsonPropertyAttribute]
        public List<ComicBookMarkItem> Bookmarks { get; set; }

        /// <summary>
        /// The internal setter lets only this assembly set the path that SaveComicProperty writes
        /// to.
        /// </summary>
        public string FileFullName { get; internal set; }
    }

    [ClassVersion("2.0.1.0", typeof(ComicBookMarkItemVersionConvertor))]
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public sealed class ComicBookMarkItem
    {
        [JsonPropertyAttribute]
        public string EpisodeName { get; set; }

        [JsonPropertyAttribute]
        public int EpisodeIndex { get; set; }

        [JsonPropertyAttribute]
        public int ImageIndex { get; set; }

        /// <summary>
        /// Date and Time are separate free-form strings, and no format is enforced here.
        /// </summary>
        [JsonPropertyAttribute]
        public string Date { get; set; }

        [JsonPropertyAttribute]
        public string Time { get; set; }
    }

    /// <summary>
    /// An empty function list means no field migrations are registered for this version.
    /// </summary>
    public sealed class ComicPropertyVersionConvertor : SerializeVersionConvertorBase
    {
        protected override void BuildFunctionList(SerializeFunctionList funcList)
        {
        }
    }

    public sealed class ComicBookMarkItemVersionConvertor : SerializeVersionConvertorBase
    {
        protected override void BuildFunctionList(SerializeFunctionList funcList)
        {
        }
    }
}
