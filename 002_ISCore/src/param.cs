/*
 * Models named settings grouped by section. A param raises PropertyChanged only when its value
 * property is assigned, so bound listeners see value changes but not changes to the other public
 * fields.
 */
using System;
using System.Collections.Generic;

namespace IS.Core
{
    public class param : System.ComponentModel.INotifyPropertyChanged
    {
        
        public String name;
        public String description;
        public Int32 type;
        private String _value;
        public String default_value;
        /// <summary>
        /// Every assignment raises the event, even when the new string equals the old one.
        /// </summary>
        public String value 
        { 
            get 
            { 
                return _value; 
            }
            set 
            { 
                _value = value;
                NotifyPropertyChanged("value");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, so this check avoids a
            // NullReferenceException.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }

    public class section_param : System.ComponentModel.INotifyPropertyChanged
    {
        public String section;
        /// <summary>
        /// Starts as an empty list, not null, so callers can add params at once.
        /// </summary>
        public List<param> paramss = new List<param>();
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    }
}
