/*
 * UI host that runs the interface and marshals actions onto its own thread.
 */
using System;

namespace ComicReader.Core.Interface
{
    public interface IUIEngine
    {
        void Run();

        void Invoke(Action action);

        bool InvokeRequired { get; }
    }
}
