/*
 * Wraps the updater's own update-check reply as an update group whose file entries can be
 * downloaded or cancelled in list order. The item list is built once from the reply and then
 * reused, so a cancel acts on the same item objects that a running download uses. The _isCancel
 * flag links the two calls. No installation happens here: both install calls always throw.
 */
using IxbeVo.Api.Thrift.Updator;
using System;
using System.Collections.Generic;

namespace IxbeVo.Update
{
    public class UpdatorUpdateGroup : IUpdateGroup
    {
        private const String UPDATE_GASKET_NAME = "UpdatorGasket.exe";

        private readonly FileUpdateResult _result;
        private List<IUpdateItem> _items;
        private readonly int _updatorProcessID;

        /// <summary>
        /// Starts false. CancelDownloadItems raises it, and DownloadItems clears it on entry and
        /// checks it before each item.
        /// </summary>
        private Boolean _isCancel;
        private int _applicationProcessID;
        private string _applicationPath;

        public UpdatorUpdateGroup(FileUpdateResult result, Int32 updatorProcessID, int applicationProcessID, string applicationPath)
        {
            _result = result;
            _updatorProcessID = updatorProcessID;
            _applicationProcessID = applicationProcessID;
            _applicationPath = applicationPath;
        }

        #region IUpdateGroup Members

        public bool HasNewVersion
        {
            get { return _result.HasNewVersion; }
        }

        public string NewVersion
        {
            get { return _result.Version; }
        }

        public bool IsForce
        {
            get { return _result.Force; }
        }

        public string Description
        {
            get { return _result.Description; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Built once, so a cancel reaches the items that are downloading.
        /// </summary>
        public List<IUpdateItem> Items
        {
            get
            {
                if (_items != null)
                {
                    return _items;
                }
                List<IUpdateItem> items = new List<IUpdateItem>();
                // Each reply entry becomes one FileUpdateItem. A null reply item list makes this
                // foreach throw, and Count then throws as well.
                foreach (FileUpdateResultItem item in _result.Items)
                {
                    items.Add(new FileUpdateItem(item));
                }
                return _items = items;
            }
        }

        public void DownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            _isCancel = false;
            Int32 index = 0;
            foreach (IUpdateItem item in Items)
            {
                // A cancel takes effect only between items; items already downloaded are left as
                // they are.
                if (_isCancel)
                {
                    return;
                }
                try
                {
                    item.Download();
                    // Counts successful downloads; with two items, done receives 1 of 2 and then 2
                    // of 2.
                    index++;
                    if (done != null)
                    {
                        done(item, index, Count);
                    }
                }
                catch (Exception ex)
                {
                    if (error != null)
                    {
                        error(ex);
                    }
                    // The first failing download ends the run, and the remaining items are
                    // skipped.
                    return;
                }
            }

        }

        public void CancelDownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            // Raised before the items are cancelled so DownloadItems does not start another item.
            _isCancel = true;
            Int32 index = 0;
            foreach (IUpdateItem item in Items)
            {
                try
                {
                    item.Cancel();
                    index++;
                    if (done != null)
                    {
                        done(item, index, Count);
                    }
                }
                catch (Exception ex)
                {
                    if (error != null)
                    {
                        error(ex);
                    }
                    // A failing Cancel ends the loop, so later items are not cancelled.
                    return;
                }
            }
        }

        public void InstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            // Always throws; no item is installed through this group.
            throw new Exception("UpdatorGasket.exe未启用!");
        }

        public void CancelInstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
