/*
 * A user control that shows the wall-clock time and hides that clock once a Variable is set. A
 * thread-pool loop refreshes the time once a second. The constructor starts the first loop.
 * Unloaded retires the loop by clearing its token, and Loaded starts a new one if none is running
 * and the control has not been disposed. Setting Variable flips ShowRealTime through its change
 * callback, and Dispose ends the loop and clears Variable.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for SimulationTimeDisplay.xaml
    /// </summary>
    public partial class SimulationTimeDisplay : UserControl, IDisposable
    {
        #region Properties

        public static readonly DependencyProperty VariableProperty = DependencyProperty.Register("Variable",
            typeof(Variable), typeof(SimulationTimeDisplay), new FrameworkPropertyMetadata(null, OnVariableChanged));

        public Variable Variable
        {
            get { return (Variable)GetValue(VariableProperty); }
            set { SetValue(VariableProperty, value); }
        }


        /// <summary>
        /// Defaults to true, so ShowRealTime reads true until a non-null Variable is set.
        /// </summary>
        public static readonly DependencyProperty ShowRealTimeProperty = DependencyProperty.Register("ShowRealTime",
            typeof(Boolean), typeof(SimulationTimeDisplay), new UIPropertyMetadata(true));

        public bool ShowRealTime
        {
            get { return (bool)GetValue(ShowRealTimeProperty); }
            set { SetValue(ShowRealTimeProperty, value); }
        }


        public static readonly DependencyProperty RealTimeProperty = DependencyProperty.Register("RealTime",
            typeof(string), typeof(SimulationTimeDisplay), new UIPropertyMetadata(null));

        public string RealTime
        {
            get { return (string)GetValue(RealTimeProperty); }
            set { SetValue(RealTimeProperty, value); }
        }


        #endregion

        /// <summary>
        /// Only Dispose clears this flag. Once it is false, the running loop stops at its next
        /// check and Loaded will not start another.
        /// </summary>
        private volatile bool _continue = true;

        /// <summary>
        /// Identifies the current clock loop; a loop whose token no longer matches exits.
        /// Cleared on Unloaded and renewed on Loaded.
        /// </summary>
        private volatile object _loopToken;

        public SimulationTimeDisplay()
        {
            InitializeComponent();
            _loopToken = new object();
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(UpdateTime), _loopToken);
            Unloaded += (s, e) => _loopToken = null;
            Loaded += (s, e) =>
            {
                // On the first Loaded the token is not null, because the constructor already
                // started a loop. This branch therefore only runs after an Unloaded, which keeps a
                // second loop from running alongside the first.
                if (_continue && _loopToken == null)
                {
                    _loopToken = new object();
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(UpdateTime), _loopToken);
                }
            };
        }

        private void UpdateTime(object status)
        {
            // Each loop compares the token it was given with the field. Once Unloaded sets the
            // field to null or Loaded replaces it, the old loop ends at its next check, within
            // about a second.
            while (_continue && status == _loopToken)
            {
                System.Threading.Thread.Sleep(1000);
                // Invoke makes this worker thread wait until the UI thread has written RealTime,
                // because the dependency property can only be set on the dispatcher thread. The
                // format gives text such as 14:07:09.250.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.RealTime = DateTime.Now.ToString("HH:mm:ss.fff");

                }));
            }
        }

        private static void OnVariableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SimulationTimeDisplay)d).OnVariableChange(e);
        }

        public void OnVariableChange(DependencyPropertyChangedEventArgs e)
        {
            if (Variable != null)
            {
                ShowRealTime = false;
            }
            else
            {
                ShowRealTime = true;
            }
        }

        public void Dispose()
        {
            _continue = false;
            Variable = null;
        }
    }
}
