/*
 * A bindable selection item that pairs a tag with its ID and name and a checked flag. Only
 * IsChecked raises change notifications, so bound views see updates to that flag alone.
 */
using IS.Core;
using System.ComponentModel;

namespace IS.Editor
{
    public class SelectTagClassBase : INotifyPropertyChanged
    {
        public SelectTagClassBase() { }
        /// <summary>
        /// The name and ID are copied once, so the tag must not be null, and later renames of the
        /// tag are not reflected in TagName.
        /// </summary>
        public SelectTagClassBase(Tag tag)
        {
            Tag = tag;
            TagName = tag.Name;
            TagID = tag.ID;
        }

        public System.Guid TagID { get; set; }
        public string TagName { get; set; }
        public Tag Tag { get; set; }
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Assigning the current value raises no notification.
                if (value == _isChecked)
                    return;

                _isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion
    }
}
