/*
 * Provides a topmost window that holds any object in its Control property and disposes that
 * object, if it is disposable, when the window is disposed.
 */
using System.Windows;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISRuntimeCanvasShape_Window.xaml
    /// </summary>
    public partial class ISRuntimeCanvasShape_Window : Window, System.IDisposable
    {
        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register("Control", typeof(object), typeof(ISRuntimeCanvasShape_Window),
                                         new UIPropertyMetadata());

        public ISRuntimeCanvasShape_Window()
        {
            InitializeComponent();

            // Keeps the window above other windows.
            Topmost = true;
        }

        public object Control
        {
            get { return GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        private void Init(object state)
        {

        }

        /// <summary>
        /// Control is cleared after disposal, so a second call finds nothing to dispose.
        /// </summary>
        public void Dispose()
        {
            if (Control is System.IDisposable)
                (Control as System.IDisposable).Dispose();

            Control = null;
        }



    }
}
