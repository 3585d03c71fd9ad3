/*
 * A topmost window that lists the alarm collection's LastAlarms through a CollectionViewSource
 * bound to lbAlarms. A background task queues a list refresh on the UI dispatcher every 1200 ms,
 * and the Closed handler sets a flag that ends that loop.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using IS.Communication;

namespace IS.Runtime
{
    public partial class wLastAlarms : Window
    {
        public class Alarm
        {
            public string Name { get; set; }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(CollectionViewSource), typeof(wLastAlarms));
        public CollectionViewSource Source { get { return (CollectionViewSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

        /// <summary>
        /// Volatile because Closed sets it on the UI thread while Refresh reads it on the worker
        /// thread.
        /// </summary>
        private volatile bool closed;

        public wLastAlarms(AlarmVariables Source1)
        {
            InitializeComponent();
            Source = new CollectionViewSource();
            Source.Source = Source1.LastAlarms;
            this.Width = 250;
            this.Height = 159;
            // Binds to Source.View on this window, so the list follows whatever view the
            // CollectionViewSource currently exposes.
            lbAlarms.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Path=new PropertyPath("Source.View"), Source=this, Mode=BindingMode.OneWay });

            Topmost = true;

            // The refresh loop runs until the window is closed.
            Closed += (s, e) => closed = true;
            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The loop blocks in Sleep, so it runs as a separate task instead of on the UI
                // thread.
                Refresh(1200);
            });
        }

        /// <summary>
        /// Queues a refresh on the UI dispatcher, then sleeps ms; it returns once the window is closed.
        /// </summary>
        private void Refresh(Int32 ms)
        {
            while (!closed)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { this.btRefresh_Click(this, null); }));
                System.Threading.Thread.Sleep(ms);
            }
        }

        private bool UserFilter(Object item)
        {
            // Keeps every alarm whose status is anything but NoAlarm; an item that is not an
            // AlarmVariable makes the cast throw.
            var a = (AlarmVariable)item;

            return a.Status != AlarmStatuses.NoAlarm;
        }

        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Regenerates the list from its source so changed values appear again; the refresh
            // loop calls this with null arguments.
            lbAlarms.Items.Refresh();
        }
    }
}
