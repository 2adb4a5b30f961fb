/*
 * Describes a batch of site packs whose download, install and cancellations each report per-item
 * progress through a callback taking the item and two counts, and report failures through an error
 * callback.
 */
using System;
using System.Collections.Generic;

using IxbeVo.Api.Thrift.Updator;

namespace IxbeVo.Update
{
    public interface ISitePackGroup
    {
        List<ISitePackItem> Items
        {
            get;
        }

        int Count
        {
            get;
        }

        void DownloadItems(Action<ISitePackItem, int, int> done, Action<Exception> error);

        void CancelDownloadItems(Action<ISitePackItem, int, int> done, Action<Exception> error);

        void InstallItems(Action<ISitePackItem, int, int> done, Action<Exception> error);

        void CancelInstallItems(Action<ISitePackItem, int, int> done, Action<Exception> error);
    }
}
