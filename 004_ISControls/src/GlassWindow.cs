using System.Windows;

namespace IS.Controls
{
    /// <summary>
    /// Base window of the suite's dialogs and torn-off tabs.
    /// </summary>
    public class GlassWindow : Window
    {
    }
}
