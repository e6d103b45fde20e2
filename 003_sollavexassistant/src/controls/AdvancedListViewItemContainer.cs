/*
 * Holds one item's ordered children, allocated on first use, with optional sorting by a named tag.
 * Add and Insert attach an item by setting its container and parent item and clearing its
 * selection flag, then auto-sort and invalidate the list; removals also re-sort. Search and Find
 * walk the subtree, and ProcessAllItems visits children before their parent. Sorting compares the
 * tag named by SortTagName, with CompareEvent consulted first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;

namespace sollavex.assistant.controls
{
    public class AdvancedListViewItemContainer : IEnumerable
    {
        public delegate void ItemCallbackHandler(AdvancedListViewItem advlvi, object state);

        /// <summary>
        /// Null until the first Add, Insert or enumeration; Count reports 0 until then.
        /// </summary>
        private List<AdvancedListViewItem> m_items;
        /// <summary>
        /// Given to each added item as its parent item.
        /// </summary>
        internal AdvancedListViewItem m_parentitem;
        internal AdvancedListView m_parentlist;
        /// <summary>
        /// A null or empty name turns sorting off.
        /// </summary>
        private string m_sorttagname;
        private bool m_sortascending = true;
        private bool m_bautosort = true;

        internal AdvancedListViewItemContainer(AdvancedListViewItem parentitem)
        {
            m_parentitem = parentitem;
        }

        public int Count
        {
            get
            {
                if (m_items != null)
                {
                    return m_items.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException before anything has been added; afterwards the list's
        /// own range check applies.
        /// </summary>
        public AdvancedListViewItem this[int idx]
        {
            get
            {
                if (m_items == null)
                {
                    throw new IndexOutOfRangeException();
                }
                return m_items[idx];
            }
        }

        /// <summary>
        /// Returns -1 for an item that is not in this container.
        /// </summary>
        public int IndexOf(AdvancedListViewItem advlvi)
        {
            return m_items.IndexOf(advlvi);
        }

        /// <summary>
        /// Post-order: for an item A with children B and C, the callback gets B, C, then A. The
        /// container's own parent item is not visited.
        /// </summary>
        public void ProcessAllItems(ItemCallbackHandler ich, object state)
        {
            ProcessAllItemsRecurse(this, ich, state);
        }

        /// <summary>
        /// Callbacks must not add or remove items in a container being walked, because the list
        /// enumerator throws InvalidOperationException on modification.
        /// </summary>
        private void ProcessAllItemsRecurse(AdvancedListViewItemContainer items, ItemCallbackHandler ich, object state)
        {
            if (items == null || items.Count <= 0)
            {
                return;
            }
            foreach (AdvancedListViewItem p in items)
            {
                ProcessAllItemsRecurse(p.m_subitems, ich, state);

                // process children before sending myself, makes stuff more natural
                ich(p, state);
            }
        }

        /// <summary>
        /// Depth-first: each item is tested before its children, and its children before later
        /// siblings.
        /// </summary>
        public AdvancedListViewItem Search(Regex rgx, bool brecurse, params string[] stagnames)
        {
            if (m_items == null)
            {
                return null;
            }
            AdvancedListViewItem temp;

            foreach (AdvancedListViewItem advlvi in m_items)
            {
                // do search of *this* guy
                if (advlvi.Match(rgx, stagnames))
                {
                    return advlvi;
                }

                // does it have children? recurse if user wants
                if (brecurse && advlvi.m_subitems != null)
                {
                    temp = advlvi.SubItems.Search(rgx, brecurse, stagnames);
                    if (temp != null)
                    {
                        return temp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A maximum of zero or less means no limit.
        /// </summary>
        public List<AdvancedListViewItem> Search(Regex rgx, bool brecurse, int imaximumitems, params string[] stagnames)
        {
            List<AdvancedListViewItem> ll = new List<AdvancedListViewItem>();
            Search(rgx, brecurse, imaximumitems, ref ll, stagnames);
            return ll;
        }

        /// <summary>
        /// All matches at this level are collected before any child container is searched, so the
        /// order differs from the single-result Search. If A does not match, its child A1 does, and
        /// sibling B does, the list is B, A1, while the single Search returns A1.
        /// </summary>
        private void Search(Regex rgx, bool brecurse, int imaximumitems, ref List<AdvancedListViewItem> ll, params string[] stagnames)
        {
            if (m_items == null)
            {
                return;
            }

            foreach (AdvancedListViewItem advlvi in m_items)
            {
                // do search of *this* guy
                if (advlvi.Match(rgx, stagnames))
                {
                    ll.Add(advlvi);
                    if (imaximumitems > 0 && ll.Count >= imaximumitems)
                    {
                        return;
                    }
                }
            }

            if (brecurse)
            {
                foreach (AdvancedListViewItem advlvi in m_items)
                {
                    // does it have children? recurse if user wants
                    if (advlvi.m_subitems != null)
                    {
                        advlvi.SubItems.Search(rgx, brecurse, imaximumitems, ref ll, stagnames);
                        if (imaximumitems > 0 && ll.Count >= imaximumitems)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits items in the same order as the single-result Search, using Match(item) as the
        /// test.
        /// </summary>
        public AdvancedListViewItem Find(AdvancedListViewItem advlvisimilar, bool brecurse)
        {
            if (m_items == null)
            {
                return null;
            }
            AdvancedListViewItem temp;

            foreach (AdvancedListViewItem advlvi in m_items)
            {
                // do search of *this* guy
                if (advlvi.Match(advlvisimilar))
                {
                    return advlvi;
                }

                // does it have children? recurse if user wants
                if (brecurse && advlvi.m_subitems != null)
                {
                    temp = advlvi.SubItems.Find(advlvisimilar, brecurse);
                    if (temp != null)
                    {
                        return temp;
                    }
                }
            }
            return null;
        }

        public AdvancedListViewItem ParentItem
        {
            get { return m_parentitem; }
        }

        /// <summary>
        /// Null when there is no parent item.
        /// </summary>
        public AdvancedListView ParentList
        {
            get
            {
                if (m_parentitem != null)
                    return m_parentitem.ParentList;
                return null;
            }
        }

        /// <summary>
        /// Setting the current value does nothing; a new value sorts at once when AutoSort is on.
        /// </summary>
        public string SortTagName
        {
            get { return m_sorttagname; }
            set
            {
                if (m_sorttagname == value)
                {
                    return;
                }
                m_sorttagname = value;
                if (m_bautosort)
                {
                    Sort();
                }
            }
        }

        /// <summary>
        /// Does not re-sort; the order takes effect on the next Sort.
        /// </summary>
        public bool SortAscending
        {
            get { return m_sortascending; }
            set { m_sortascending = value; }
        }

        /// <summary>
        /// Governs the sorts done by Add, Insert, Remove and SortTagName; switching it on does not
        /// sort by itself.
        /// </summary>
        public bool AutoSort
        {
            get { return m_bautosort; }
            set { m_bautosort = value; }
        }

        /// <summary>
        /// List.Sort is not stable, so items that compare equal may change their relative order on
        /// each sort.
        /// </summary>
        public void Sort()
        {
            if (m_items == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_sorttagname))
            {
                return;
            }

            // sort items
            if (m_sortascending)
            {
                m_items.Sort(new Comparison<AdvancedListViewItem>(SortCompareAscending));
            }
            else
            {
                m_items.Sort(new Comparison<AdvancedListViewItem>(SortCompareDescending));
            }

            // redraw
            if (ParentList != null)
            {
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// A nonzero result decides the order, and zero falls through to comparing tags; in
        /// descending order the result is negated as well. With several subscribers, only the last
        /// handler's result is used.
        /// </summary>
        public event Comparison<AdvancedListViewItem> CompareEvent;

        private int SortCompareDescending(AdvancedListViewItem item1, AdvancedListViewItem item2)
        {
            return -SortCompareAscending(item1, item2); // just invert sort output
        }

        /// <summary>
        /// In ascending order, null values come first. Values of the same type compare natively, so
        /// 9 comes before 10. Mixed or non-comparable types compare their text case-insensitively,
        /// so an int 10 against a long 9 compares "10" with "9" and puts 10 first.
        /// </summary>
        private int SortCompareAscending(AdvancedListViewItem item1, AdvancedListViewItem item2)
        {
            if (CompareEvent != null)
            {
                int retval = CompareEvent(item1, item2);
                if (retval != 0)
                {
                    return retval;
                }
            }
            object o1 = item1[m_sorttagname];
            object o2 = item2[m_sorttagname];
            if (o1 == null && o2 == null)
            {
                return 0;
            }
            if (o1 == null)
            {
                return -1;
            }
            if (o2 == null)
            {
                return 1;
            }
            if (o1.GetType() == o2.GetType())
            {
                if (o1 is int)
                {
                    return ((int)o1).CompareTo((int)o2);
                }
                else if (o1 is IComparable)
                {
                    return ((IComparable)o1).CompareTo(o2);
                }
            }
            return string.Compare(o1.ToString(), o2.ToString(), true);
        }

        /// <summary>
        /// Auto-sort here ignores the item's SortEnabled and can move the item away from idx. The
        /// item is not removed from any previous container.
        /// </summary>
        public void Insert(int idx, AdvancedListViewItem item)
        {
            if (m_items == null)
            {
                m_items = new List<AdvancedListViewItem>();
            }
            item.m_container = this;
            item.m_selected = false;
            item.m_parentitem = ParentItem;
            m_items.Insert(idx, item);
            if (m_bautosort)
            {
                Sort(); // will invalidate
            }
            if (ParentList != null)
            {
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// Auto-sort runs only when the new item's SortEnabled is true; the list is invalidated
        /// either way.
        /// </summary>
        public void Add(AdvancedListViewItem item)
        {
            if (m_items == null)
            {
                m_items = new List<AdvancedListViewItem>();
            }
            item.m_container = this;
            item.m_selected = false;
            item.m_parentitem = ParentItem;
            m_items.Add(item);
            if (m_bautosort && item.SortEnabled)
            {
                Sort(); // will invalidate
            }
            if (ParentList != null)
            {
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// Removed items keep their container and parent links, and the list's selection is not
        /// changed.
        /// </summary>
        public void Clear()
        {
            if (m_items == null)
            {
                return;
            }
            m_items.Clear();
            if (ParentList != null)
            {
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// The list's selection is cleared when the removed item was selected; the removed item
        /// keeps its container and parent links.
        /// </summary>
        public void Remove(AdvancedListViewItem item)
        {
            if (m_items == null)
            {
                return;
            }
            m_items.Remove(item);
            if (m_bautosort)
            {
                Sort(); // will invalidate
            }
            if (ParentList != null)
            {
                if (item.Selected)
                {
                    ParentList.SelectedItem = null;
                }
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// Unlike Remove(item), this does not change the list's selection.
        /// </summary>
        public void Remove(int idx)
        {
            if (m_items == null)
            {
                return;
            }
            m_items.RemoveAt(idx);
            if (m_bautosort)
            {
                Sort(); // will invalidate
            }
            if (ParentList != null)
            {
                ParentList.Invalidate();
            }
        }

        /// <summary>
        /// Enumerating an empty container allocates the item list.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            if (m_items == null)
            {
                m_items = new List<AdvancedListViewItem>();
            }
            return m_items.GetEnumerator();
        }
    }
}
