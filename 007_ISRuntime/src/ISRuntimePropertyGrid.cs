/*
 * Shows a faceplate form for the selected canvas element and can also open that form in its own
 * window. Setting Element calls Initialise, except for tab item canvases. Initialise disposes the
 * previous form and builds a new one by reflection. It then undocks when the project settings ask
 * for it or when the element sits inside an external tab window. Undocked windows live in a static
 * dictionary keyed by element and shared by every grid instance, so a second undock for the same
 * element reuses its window. Project and Communication are read lazily from the view model when
 * not set.
 */
namespace IS.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using AspenTech.AspenOperatorTraining.Infrastructure;
    using AspenTech.AspenOperatorTraining.Localization;
    using Communication;
    using Variable = IS.Communication.Variable;
    using Infragistics.Controls.Charts;
    using IS.Controls;
    using IS.Core;
    using IS.Helper;
    using Unity;
    using Runtime;

    public partial class ISRuntimePropertyGrid : UserControl, IDisposable
    {
        #region Members

        /// <summary>
        /// Static, so one window per element across all grid instances; entries are removed in
        /// window_Closed, and Dispose on any instance closes all of them.
        /// </summary>
        private static IDictionary<IISCanvasControl, ISRuntimeCanvasShape_Window> _windows = new Dictionary<IISCanvasControl, ISRuntimeCanvasShape_Window>();

        private ProjectRuntime _Project;
        private CommunicationBase _Communication;

        #endregion

        #region Properties

        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        public ProjectRuntime Project
        {
            get
            {
                // While the view model is missing or not an AOTRuntimeViewModel this returns null,
                // and the lookup is retried on every read until it succeeds.
                if (_Project == null)
                {
                    AOTRuntimeViewModel viewModel = this.ViewModel as AOTRuntimeViewModel;
                    if (viewModel != null)
                    {
                        _Project = viewModel.Project as ProjectRuntime;
                    }
                }
                return _Project;
            }
            set
            {
                // Assigning null clears the cache, so the next read fetches the project from the
                // view model again.
                if (_Project == value)
                {
                    return;
                }
                _Project = value;
            }
        }

        public CommunicationBase Communication
        {
            get
            {
                // Same lazy lookup as Project; after Dispose sets this to null, a later read
                // refills it from the view model.
                if (_Communication == null)
                {
                    AOTRuntimeViewModel viewModel = this.ViewModel as AOTRuntimeViewModel;
                    if (viewModel != null)
                    {
                        _Communication = viewModel.Communication;
                    }
                }
                return _Communication;
            }
            set
            {
                if (_Communication == value)
                {
                    return;
                }
                _Communication = value;
            }
        }

        #region SimulationTimeVariable

        public static readonly DependencyProperty SimulationTimeVariableProperty = DependencyProperty.Register("SimulationTimeVariable", typeof(Variable), typeof(ISRuntimePropertyGrid), new UIPropertyMetadata(null));

        public Variable SimulationTimeVariable
        {
            get { return (Variable)GetValue(SimulationTimeVariableProperty); }
            // ShowTimeVariable follows this value only when it is assigned through this wrapper;
            // WPF bindings and direct SetValue calls skip the CLR setter.
            set
            {
                SetValue(SimulationTimeVariableProperty, value);

                if (value == null) this.ShowTimeVariable = false;
                else this.ShowTimeVariable = true;
            }
        }


        #endregion //SimulationTimeVariable

        #region Element

        /// <summary>
        /// The change callback runs only when the effective value actually changes, so assigning
        /// the same element twice does not rebuild the form.
        /// </summary>
        public static readonly DependencyProperty ElementProperty = DependencyProperty.Register("Element", typeof(IISCanvasControl), typeof(ISRuntimePropertyGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnElementChanged));

        public IISCanvasControl Element
        {
            get { return (IISCanvasControl)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }

        /// <summary>
        /// OnElementChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISRuntimePropertyGrid)d).OnElementChange(e);
        }

        /// <summary>
        /// OnElementChange
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public void OnElementChange(DependencyPropertyChangedEventArgs e)
        {
            // For a tab item canvas the current faceplate content is left untouched; any other
            // value, including null, clears and rebuilds the content.
            if (!(this.Element is ISRuntimeTabItemCanvas))
            {
                this.Initialise();
            }
        }

        #endregion //Element

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(ISRuntimePropertyGrid), new PropertyMetadata(null));

        /// <summary>
        /// ShowTimeVariable
        /// </summary>
        public bool ShowTimeVariable
        {
            get { return (bool)GetValue(ShowTimeVariableProperty); }
            set { SetValue(ShowTimeVariableProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowTimeVariable.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowTimeVariableProperty =
            DependencyProperty.Register("ShowTimeVariable", typeof(bool), typeof(ISRuntimePropertyGrid), new UIPropertyMetadata(false));

        public bool ShowSequencerToolbar
        {
            get { return (bool)GetValue(ShowSequencerToolbarProperty); }
            set { SetValue(ShowSequencerToolbarProperty, value); }
        }

        public static readonly DependencyProperty ShowSequencerToolbarProperty =
            DependencyProperty.Register("ShowSequencerToolbar", typeof(bool), typeof(ISRuntimePropertyGrid), new UIPropertyMetadata(false));

        public bool PauseOrResumeSequencer
        {
            get { return (bool)GetValue(PauseOrResumeSequencerProperty); }
            set { SetValue(PauseOrResumeSequencerProperty, value); }
        }

        public static readonly DependencyProperty PauseOrResumeSequencerProperty =
            DependencyProperty.Register("PauseOrResumeSequencer", typeof(bool), typeof(ISRuntimePropertyGrid), new UIPropertyMetadata(false));

        public bool StopSequencer
        {
            get { return (bool)GetValue(StopSequencerProperty); }
            set { SetValue(StopSequencerProperty, value); }
        }

        public static readonly DependencyProperty StopSequencerProperty =
            DependencyProperty.Register("StopSequencer", typeof(bool), typeof(ISRuntimePropertyGrid), new UIPropertyMetadata(false));

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ISRuntimePropertyGrid()
        {
            InitializeComponent();
        }

        private void Initialise()
        {
            // Disposes and removes the previous form before a new one is created, so only one
            // docked form exists at a time.
            this.Clear();

            UserControl control = this.GetForm();
            // When no form type matches, the content stays empty and the header keeps the plain
            // label that Clear set.
            if (control != null)
            {
                PART_Content.Content = control;
                
                PART_Faceplate.Header = string.Format("{0} - {1}", AOTResource.MODULE_RUNTIME_GROUPBOX_FACEPLATE, this.Element.ToString());
            }

            // Undocking happens even when no docked form was built; Undock then builds its own
            // form and does nothing when none can be made.
            if (Project != null && (this.Project.Globals.OpenFacePlate || VisualTree.FindParent<ISTabExternalWindow>(this.Element as DependencyObject) != null))    // Undock by project settings or control is in external window
            {
                Point? position = null;
                if (Element is UIElement)
                {
                    // PointToScreen returns device pixels, while Window.Left/Top use
                    // device-independent units. At 150% scaling, a screen point of (300, 150)
                    // becomes (200, 100), which places the window over the element's top-left
                    // corner.
                    Point p = (Element as UIElement).PointToScreen(new Point(0, 0));
                    PresentationSource source = PresentationSource.FromVisual(Element as UIElement);                    
                    position = source.CompositionTarget.TransformFromDevice.Transform(p);
                }

                // Undock builds a second form instance for the window, separate from the one
                // docked in PART_Content.
                Undock(position);                
            }
        }

        /// <summary>
        /// Used by the undock button; without a position the window opens at its default location.
        /// </summary>
        private void Undock()
        {
            Undock(null);
        }

        private void Undock(Point? position)
        {
            if (this.Element == null) return;
            try
            {

                ISRuntimeCanvasShape_Window window = null;
                // An element that already has an open window gets that window back; the position
                // is ignored for it.
                if (_windows.ContainsKey(this.Element))
                {
                    window = _windows[this.Element];
                }
                else
                {
                    UserControl control = this.GetForm();
                    if (control == null) return;

                    window = new ISRuntimeCanvasShape_Window
                    {
                        Control = control,
                        Title = this.Element.ToString()
                    };

                    // The position only applies to newly created windows.
                    if(position.HasValue)
                    {
                        window.Left = position.Value.X;
                        window.Top = position.Value.Y;
                    }

                    // The window is registered before being shown so that window_Closed can find
                    // and remove it later.
                    _windows.Add(this.Element, window);
                    window.Closed += window_Closed;
                }

                // Show, Activate and Focus together bring a reused window back to the front.
                window.Show();
                window.Activate();
                window.Focus();
            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed, so the button click never throws.
                Injection.WriteLine(exc);
            }
        }

        private void Clear()
        {
            // Forms that hold resources implement IDisposable and are released here before being
            // dropped.
            IDisposable disposable = PART_Content.Content as IDisposable;
            if (disposable != null) disposable.Dispose();

            PART_Faceplate.Header = AOTResource.MODULE_RUNTIME_GROUPBOX_FACEPLATE;
            PART_Content.Content = null;
        }

        /// <summary>
        /// Returns the UserControl of the selected Element
        /// </summary>
        /// <returns>UserControl</returns>
        private UserControl GetForm()
        {
            // Returns null whenever no form can be built, and callers treat null as "show
            // nothing".
            if (Element == null) return null;

            try
            {
                Type type = Element.GetType();

                //If the Element has an embedded view return that prtoperty grid
                if (Element is ICustomFacePlate)
                {
                    var customFacePlate = Element as ICustomFacePlate;
                    // A custom faceplate is used only when it exists and has non-empty content;
                    // otherwise the lookup falls through to the naming convention below.
                    if (customFacePlate.CustomFacePlate != null && !string.IsNullOrEmpty(customFacePlate.CustomFacePlate.FacePlateContent))
                    {
                        // Looks for a constructor on the custom faceplate form that takes the
                        // element's runtime type, project, communication, container and view
                        // model, in that order; if none is found the method returns null instead
                        // of trying the convention.
                        ConstructorInfo constructorCustomPlateInfo = typeof(ISRuntimeCanvasCustomFacePlate_Form).GetConstructor(new[] { type, typeof(ProjectRuntime), typeof(CommunicationBase), typeof(IUnityContainer), typeof(IAOTViewModel) });
                        if (constructorCustomPlateInfo == null) return null;
                        return constructorCustomPlateInfo.Invoke(new object[] { this.Element, this.Project, this.Communication, this.UnityContainer, this.ViewModel }) as UserControl;
                    }
                }
                
                // The form type comes from the element's class name. An element of type ValveShape
                // maps to IS.Runtime.ValveShape_Form. Without an assembly name, Type.GetType
                // searches only the calling assembly and mscorlib.
                Type userControl = Type.GetType(string.Format("IS.Runtime.{0}_Form", type.Name));
                if (userControl == null) return null;

                // The form needs a constructor taking the element's runtime type; without one
                // there is no faceplate.
                ConstructorInfo constructorInfo = userControl.GetConstructor(new[] { type });
                if (constructorInfo == null) return null;

                return constructorInfo.Invoke(new object[] { this.Element }) as UserControl;
            }
            catch (Exception exc)
            {
                // Reflection and constructor errors are logged and turned into a null result.
                Injection.WriteLine(exc);
                return null;
            }
        }

        #endregion //Methods

        #region Events

        private void btnUndock_Click(object sender, RoutedEventArgs e)
        {
            // Uses the parameterless overload, so the window gets no precomputed position.
            this.Undock();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            var window = sender as ISRuntimeCanvasShape_Window;
            if (window == null) return;

            IISCanvasControl element = null;
            // The dictionary is keyed by element, so the closed window's entry is found by
            // scanning the values.
            foreach (var item in _windows)
            {
                if (item.Value == window)
                {
                    element = item.Key;
                    break;
                }
            }
            if (element != null)
            {
                _windows.Remove(element);
            }
            
            // The window is disposed after removal, so a later undock for the same element creates
            // a fresh window.
            window.Dispose();
        }

        #endregion //Events

        #region IDisposable

        public void Dispose()
        {
            if (_windows != null)
            {
                // ToList takes a snapshot because each Close raises Closed, and window_Closed
                // removes entries from _windows while the loop is still running.
                foreach (ISRuntimeCanvasShape_Window window in _windows.Values.ToList())
                {
                    window.Close();
                }
                // Clears any entries that were still left after the windows closed.
                _windows.Clear();
            }

            this.Communication = null;
            // Setting Element to null fires OnElementChanged when an element was set. That runs
            // Initialise, which calls Clear and disposes the docked form.
            Element = null;
        }

        #endregion //IDisposable
    }
}
