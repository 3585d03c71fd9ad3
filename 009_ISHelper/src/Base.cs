using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace IS.Helper
{
    /// <summary>
    /// Base of the model classes: raises PropertyChanged for the setters that call OnChange.
    /// </summary>
    [Serializable]
    public class Base : INotifyPropertyChanged, IDisposable
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dispatcher of the user interface thread, set by the host.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Raised on the user interface thread when the host has set one: values change on worker
        /// threads while the listeners update controls.
        /// </summary>
        protected void OnChange([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(handler, this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
