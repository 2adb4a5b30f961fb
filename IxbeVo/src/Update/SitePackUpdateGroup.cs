/*
 * Runs a list of site pack results as one sequential batch. Items lazily turns each
 * SitePackInfoResult into a SitePackUpdateItem and keeps that list. DownloadItems and
 * CancelDownloadItems walk the items in order and report progress as the item, a 1-based position
 * and the total. The first exception goes to the error callback and stops the loop, so later items
 * are skipped. With three items where the second fails: load(item1,1,3), done(item1,1,3), then
 * error(e), and item 3 is never attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeVo.Api.Thrift.Updator;
using WelreZa.Utilities;

namespace IxbeVo.Update
{
    public class SitePackUpdateGroup
    {
        private readonly List<SitePackInfoResult> _resultList;
        private List<SitePackUpdateItem> _items;

        public SitePackUpdateGroup(List<SitePackInfoResult> resultList)
        {
            this._resultList = resultList;
        }

        /// <summary>
        /// Built once, so a cancel reaches the items that are downloading.
        /// </summary>
        public List<SitePackUpdateItem> Items
        {
            get 
            {
                // A null result list makes Select throw ArgumentNullException on first access, and
                // that includes reading Count.
                return _items ?? (_items = _resultList.Select(item =>
                {
                    return new SitePackUpdateItem(item);
                }).ToList());
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public void DownloadItems(Action<SitePackUpdateItem, int, int> load, Action<SitePackUpdateItem, int, int> done, Action<Exception> error)
        {
            int index = 0;
            foreach (var item in Items)
            {
                try
                {
                    // Inside the load callback, index has not yet been incremented, so index + 1
                    // is the position of the item that is downloading.
                    item.Download(() =>
                    {
                        if (load != null)
                            load(item, index + 1, Count);
                    });
                    // The increment happens only after Download returns without throwing, so done
                    // receives the number of items finished so far.
                    index++;
                    if (done != null)
                        done(item, index, Count);
                }
                catch (Exception e)
                {
                    if (error != null)
                        error(e);
                    // Returns rather than continuing, so one failure ends the whole batch.
                    return;
                }
            }
        }

        /// <summary>
        /// Calls Cancel on each item in order with the same progress counts; an exception from any
        /// Cancel ends the loop and leaves the remaining items uncancelled.
        /// </summary>
        public void CancelDownloadItems(Action<SitePackUpdateItem, int, int> done, Action<Exception> error)
        {
            int index = 0;
            foreach (var item in Items)
            {
                try
                {
                    item.Cancel();
                    index++;
                    if (done != null)
                        done(item, index, Count);
                }
                catch (Exception e)
                {
                    if (error != null)
                        error(e);
                    return;
                }
            }
        }

        
    }
}
