// Stand-in for the host shell's screen contracts (AspenTech.Visualisation.CommonShell): the screen control,
// screen subject and state, the show-screen request (event, arguments, options) and the shell window's data.
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Events;

namespace AspenTech.Visualisation.CommonShell
{
    /// <summary>
    /// A screen the shell hosts in a pane; Header is the pane's caption, so the screen itself shows
    /// only its content within its border and background.
    /// </summary>
    public class ScreenContentControl : HeaderedContentControl
    {
        private static readonly ControlTemplate _PaneTemplate = CreatePaneTemplate();

        public ScreenContentControl()
        {
            Template = _PaneTemplate;
        }

        private static ControlTemplate CreatePaneTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(ScreenContentControl)) { VisualTree = border };
        }
    }

    public class ScreenSubject
    {
    }

    public class ScreenState
    {
    }

    public enum ShowScreenReuseOptions
    {
        ReuseTabAndContent,
        NeverReuse,
        NeverUseExisting,
        AddTaskParameters,
        AlwaysNew,
        NewScreen
    }

    public enum ScreenLocation
    {
        Default,
        BeforeActiveScreen,
        AfterInitiator,
        Left,
        Right,
        RightTop
    }

    public class ShowScreenOptions
    {
        public bool CreateNewTab { get; set; }

        public ScreenLocation InitialLocation { get; set; }

        public string PaneName { get; set; }

        public ShowScreenReuseOptions ReuseExisting { get; set; }
    }

    public class ShowScreenEventArgs
    {
        public string ScreenFactoryKey { get; set; }

        public ScreenSubject ScreenSubject { get; set; }

        public Size InitialSize { get; set; }

        public string PaneName { get; private set; }

        public bool CreateNewTab { get; private set; }

        public ScreenLocation InitialLocation { get; private set; }

        public ShowScreenReuseOptions ReuseExisting { get; private set; }

        public void ApplyShowScreenOptions(ShowScreenOptions options)
        {
            PaneName = options.PaneName;
            CreateNewTab = options.CreateNewTab;
            InitialLocation = options.InitialLocation;
            ReuseExisting = options.ReuseExisting;
        }
    }

    public class ShowScreenEvent : CompositePresentationEvent<ShowScreenEventArgs>
    {
    }

    /// <summary>
    /// The shell window's data context: the screen of the selected pane.
    /// </summary>
    public class CommonShellWindow : System.ComponentModel.INotifyPropertyChanged
    {
        private object _ActiveScreen;

        /// <summary>
        /// Raises PropertyChanged, so ribbon bindings through it follow the selected pane.
        /// </summary>
        public object ActiveScreen
        {
            get { return _ActiveScreen; }
            set
            {
                _ActiveScreen = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ActiveScreen"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
