/*
 * Wraps an application update-check reply as an update group: reply values are passed through, and
 * the reply's file entries become update items that are downloaded, cancelled and installed in
 * list order. The item list is built on first use and then reused, so the download, cancel and
 * install calls all act on the same item objects and share the _isCancel flag. Each call reports
 * progress through done with a 1-based position and the total, and reports the first failure
 * through error.
 */
using IxbeVo.Api.Thrift.Updator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeVo.Update
{
    public class ApplicationUpdateGroup : IUpdateGroup
    {

        private readonly FileUpdateResult _result;
        private List<IUpdateItem> _items;

        /// <summary>
        /// Raised by CancelDownloadItems and checked by DownloadItems before each item;
        /// DownloadItems clears it when it starts.
        /// </summary>
        private Boolean _isCancel;
        private int _applicationProcessID;
        private string _applicationPath;

        public ApplicationUpdateGroup(FileUpdateResult result, int applicationProcessID, string applicationPath)
        {
            _result = result;
            _applicationProcessID = applicationProcessID;
            _applicationPath = applicationPath;
            _isCancel = false;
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

        public string Description
        {
            get { return _result.Description; }
        }

        public bool IsForce
        {
            get { return _result.Force; }
        }

        /// <summary>
        /// Reading Count builds the item list, so it also needs _result.Items to be non-null.
        /// </summary>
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
                // A null reply item list makes this foreach throw. Every entry becomes a
                // FileUpdateItem, which InstallItems relies on when it deletes backups.
                foreach (FileUpdateResultItem item in _result.Items)
                {
                    items.Add(new FileUpdateItem(item));
                }
                return _items = items;
            }
        }

        public void DownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            // Cleared first so a cancel from an earlier run does not stop this one; a cancel only
            // takes effect between items.
            _isCancel = false;
            Int32 index = 0;
            foreach (IUpdateItem item in Items)
            {
                if (_isCancel)
                {
                    return;
                }
                try
                {
                    item.Download();
                    // Counts successful downloads; with three items, done receives 1 of 3, 2 of 3
                    // and then 3 of 3.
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
                    // The first failure ends the run: error receives the exception and later items
                    // stay undownloaded.
                    return;
                }
            }

        }

        public void CancelDownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            // Raising the flag before cancelling the items makes a running DownloadItems stop at
            // its next check.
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
                    return;
                }
            }
        }

        public void InstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            // Checked up front so no file is replaced while any target is in use; error then gets
            // a generic exception and nothing is installed or rolled back.
            if (Items.Any(item => IxbeVo.IO.FileEx.IsFileInUse(item.UpdateItemInfo.InstallPath)))
            {
                if (error != null)
                {
                    error(new Exception("文件被占用中"));
                }
                return;
            }


            Int32 index = 0;
            Boolean hasError = false;
            foreach (IUpdateItem item in Items)
            {
                try
                {
                    item.Install();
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
                    hasError = true;
                    // Stops at the first failure so no further item is installed before the
                    // rollback.
                    break;
                }
            }
            if (hasError)
            {
                // Every item is rolled back, including those whose Install never ran, and rollback
                // exceptions are swallowed so one failing rollback does not stop the rest.
                foreach (IUpdateItem item in Items)
                {
                    try
                    {
                        item.Rollback();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                // The foreach casts each item to FileUpdateItem, which holds because Items is
                // built only from FileUpdateItem instances.
                foreach (FileUpdateItem item in Items)
                {
                    item.DeleteBackup();
                }
            }

        }

        public void CancelInstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
