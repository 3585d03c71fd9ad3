/*
 * Keeps a text payload plus a thread-safe list of CanvasDataItem entries and tracks whether the
 * payload has been edited. Serialize writes the Data text as one line, then lets each item append
 * its own output in list order; Deserialize throws NotSupportedException. AddItem and RemoveItem
 * match entries by ID rather than by reference. UpdateData marks the object dirty only after
 * IsInitialized has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IS.Core
{
    public class CanvasData : IS.Helper.Base, IISSerializable
    {
        #region Constructors

        public CanvasData()
        {
            Items = new IS.Helper.ThreadSafeList<CanvasDataItem>();
        }

        #endregion

        #region IISSerializable Members

        public void Deserialize(System.Xml.XmlNode node)
        {
            throw new NotSupportedException();
        }

        public void Serialize(StringBuilder sb)
        {
            sb.AppendLine(this.Data);
            foreach (var item in this.Items)
            {
                item.Serialize(sb);
            }
        }


        #endregion

        #region Public Properties

        private Guid _id = Guid.NewGuid();
        public Guid ID
        {
            get { return _id; }
            set
            {
                _id = value;
                OnChange("ID");
            }
        }

        private string _data;
        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                OnChange("Data");
            }
        }

        public IS.Helper.ThreadSafeList<CanvasDataItem> Items { get; set; }

        #endregion

        #region Public Methods

        public void AddItem(CanvasDataItem item)
        {
            // Matching by ID means a second instance carrying an ID already in the list is
            // ignored, so the list holds at most one entry per ID when filled through AddItem.
            var findItem = Items.FirstOrDefault(i => object.Equals(i.ID, item.ID));
            if (findItem == null)
            {
                this.Items.Add(item);
            }
        }

        public void RemoveItem(CanvasDataItem item)
        {
            // The stored instance with the same ID is removed, which may be a different object
            // from the one passed in.
            var findItem = Items.FirstOrDefault(i => object.Equals(i.ID, item.ID));
            if (findItem != null)
            {
                this.Items.Remove(findItem);
            }
        }

        public void UpdateData(string data)
        {
            // The static string.Equals treats two nulls as equal, so replacing a null Data with
            // null does not count as a change.
            var findEqualData = string.Equals(this.Data, data);
            // Before IsInitialized is set, loading the first value does not mark the object dirty.
            // Nothing in this class clears IsDirty again.
            if (this.IsInitialized && !findEqualData)
            {
                IsDirty = true;
            }
            this.Data = data;
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Unlike ID and Data, IsDirty and IsInitialized raise no change notification.
        /// </summary>
        private bool _isDirty;
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        private bool _isInitialized;
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                _isInitialized = value;
            }
        }

        #endregion

    }
}
