/*
 * Stores one serialized data string under a generated ID and tracks whether it has been edited.
 * Once IsInitialized is true, assigning different Data sets IsDirty, and nothing in this class
 * clears it. Serialize appends Data unchanged.
 */
using System;
using System.Linq;
using System.Text;

namespace IS.Core
{
    public class CanvasDataItem
    {
        private bool _isDirty = false;
        private bool _isInitialized = false;
        private string _data = string.Empty;
        public CanvasDataItem()
        {
            this.ID = Guid.NewGuid();
        }
        public Guid ID { get; set; }
        public string Data
        {
            get { return _data; }
            set
            {
                // Assignments made before IsInitialized is set, such as the initial load, never
                // mark the item dirty.
                bool isEqual = string.Equals(_data, value);
                if (IsInitialized && !isEqual)
                {
                    IsDirty = true;
                }
                _data = value;
            }
        }

        public void Serialize(StringBuilder sb)
        {
            sb.Append(this.Data);

        }

        public bool IsDirty { get { return _isDirty; } set { _isDirty = value; } }
        public bool IsInitialized { get { return _isInitialized; } set { _isInitialized = value; } }
    }
}
