/*
 * One downloadable site pack with its descriptive metadata, whose Download and Install signal
 * completion through the given callback.
 */
using System;

namespace IxbeVo.Update
{
    public interface ISitePackItem
    {

        string  Name { get; }

        string FileName { get; }

        int ComicCount { get; }

        string UpdateTime { get; }

        string RequiredVersion { get; }

        string Url { get; }

        void Download(Action done);

        void Cancel();

        void Install(Action done);
    }
}
