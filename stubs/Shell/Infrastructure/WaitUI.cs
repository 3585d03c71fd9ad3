// Stand-in for the host shell's wait box (AspenTech.AspenOperatorTraining.Infrastructure.AOTWaitUI):
// a small window showing a text until it is closed.
using System.Windows;
using System.Windows.Controls;

namespace AspenTech.AspenOperatorTraining.Infrastructure
{
    public class AOTWaitUI
    {
        private static readonly AOTWaitUI _Ui = new AOTWaitUI();
        private Window _Window;
        private string _Text;

        public static AOTWaitUI Ui
        {
            get { return _Ui; }
        }

        public void SetDisplayText(string text)
        {
            _Text = text;
            if (_Window != null)
            {
                ((TextBlock)_Window.Content).Text = text;
            }
        }

        public void Show()
        {
            if (_Window == null)
            {
                _Window = new Window
                {
                    Content = new TextBlock { Text = _Text, Margin = new Thickness(20) },
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.ToolWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Owner = Application.Current != null ? Application.Current.MainWindow : null
                };
                _Window.Closed += (s, e) => _Window = null;
            }
            _Window.Show();
        }

        public void Close()
        {
            if (_Window != null)
            {
                _Window.Close();
            }
        }
    }
}
