/*
 * Keeps a list of records that read from or write to a stream, letting the base block drive it
 * through Transfer, Write and ComputeChecksum. Reading rebuilds the list from the base count;
 * Write stores the list's count in the base before finishing each item; ComputeChecksum chains
 * each item's WriteTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Monitoring;
using App.Protocol;

namespace App.Devices
{
    public class RecordList<T0> : DataBlockBase, IList<T0> where T0 : IDeviceCommands, new()
    {
        #region Attributes
        protected List<T0> items;
        #endregion

        #region Constructor
        public RecordList(MonitorCommand ofType) : base(ofType)
        {
            items = new List<T0>();
        }
        public RecordList() : this(MonitorCommand.Default)
        {
        }
        #endregion

        #region Overrides
        protected override bool Transfer(Stream stream, bool convertBuffer)
        {
            bool result = true;
            try
            {
                if (convertBuffer)
                {
                    // Reading replaces the contents; the loop bound comes from GetCount, not
                    // Count, which Clear has just made zero.
                    Clear();
                    result = true;
                    for (int i = 0; (i < GetCount()) && (result != false); i++)
                    {
                        T0 item = new T0();
                        // Each record starts from its reset state, and only records that read
                        // fully are added; the first failure stops the loop.
                        item.Reset();
                        result = item.Transfer(stream, convertBuffer);
                        if (result)
                            this.Add(item);
                    }
                }
                else
                {
                    bool partial = true;
                    // Writing stops at the first record whose Transfer fails, and that failure
                    // becomes the result.
                    for (int j = 0; (j < Count) && (result != false); j++)
                    {
                        partial = this[j].Transfer(stream, convertBuffer);
                        result = partial;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in either direction turns into a false result rather than leaving
                // this method.
                result = false;
            }
            return result;
        }

        public override void Write()
        {
            // The cast wraps above 65535 items, so 65536 records would store a count of 0.
            this.SetCount((ushort)Count);
            for (int i = 0; (i < Count); i++)
            {
                items[i].Finish();
            }
            base.Write();
        }

        /// <summary>
        /// Returns the index of the first record whose MatchesId accepts the id, or -1; an
        /// exception from MatchesId is not caught here.
        /// </summary>
        public int FindIndexById(uint id)
        {
            for (int i = 0; (i < items.Count); i++)
            {
                if (items[i].MatchesId(id) == true)
                {
                    return i;
                }
            }
            return -1;
        }
        protected override ushort ComputeChecksum(ushort p)
        {
            ushort result = p;
            try
            {
                for (int i = 0; (i < Count); i++)
                {
                    // Each record's WriteTo takes the running value and returns the next, so order
                    // matters; an empty list returns p unchanged.
                    result = this[i].WriteTo(result);
                }
            }
            catch (Exception)
            {
                // On any exception the partial result is dropped and the starting value p is
                // returned.
                result = p;
            }
            return result;
        }
        #endregion

        #region Indexer
        public T0 this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        } 
        #endregion

        #region IList<T0> Members
        public int IndexOf(T0 item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, T0 item)
        {
            items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }
        #endregion

        #region ICollection<T0> Members
        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T0 item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T0 item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T0[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(T0 item)
        {
            return items.Remove(item);
        }
        #endregion

        #region IEnumerable<T0> Members
        public IEnumerator<T0> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
        #endregion
    }
}
