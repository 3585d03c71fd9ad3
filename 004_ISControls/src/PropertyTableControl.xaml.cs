/*
 * User control that hosts one property grid at a time, the editor grid or the sequencer grid
 * depending on IsSequencer, and feeds it through one-way bindings to its own dependency
 * properties. Event aggregator messages drive it: a change-property-control event rebuilds the
 * grid when the mode or data ID differs, and a palette-selection event updates the selected
 * control. SubscribeEvents does nothing until EventAggregator is injected, IniPropertyGridControl
 * needs UnityContainer to build up the grid, and Closing unbinds, unsubscribes and drops the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using AspenTech.AspenOperatorTraining.Localization;
using Unity;
using System.Collections.ObjectModel;

namespace IS.Controls
{
    /// <summary>
    /// Interaction logic for PropertyTableControl.xaml
    /// </summary>
    public partial class PropertyTableControl : UserControl
    {
        #region Dependency constructor

        [Unity.Dependency]
        public Unity.IUnityContainer UnityContainer
        {
            get;
            set;
        }

        /// <summary>
        /// SubscribeEvents skips subscribing while this is null; Closing expects it to be set.
        /// </summary>
        [Unity.Dependency]
        public Microsoft.Practices.Composite.Events.IEventAggregator EventAggregator
        {
            get;
            set;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Chooses which grid IniPropertyGridControl creates and which type ClearBinding casts
        /// Content to, so it must still match the hosted grid whenever ClearBinding runs.
        /// </summary>
        public static readonly DependencyProperty IsSequencerProperty = DependencyProperty.Register("IsSequencer", typeof(Boolean), typeof(PropertyTableControl), new UIPropertyMetadata(false));

        public Boolean IsSequencer
        {
            get { return (Boolean)GetValue(IsSequencerProperty); }
            set { SetValue(IsSequencerProperty, value); }
        }

        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register("Project", typeof(IS.Core.Project), typeof(PropertyTableControl), new UIPropertyMetadata(null));

        public IS.Core.Project Project
        {
            get { return (IS.Core.Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public static readonly DependencyProperty ScreensProperty = DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(PropertyTableControl), new UIPropertyMetadata(null));

        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
            set { SetValue(ScreensProperty, value); }
        }

        /// <summary>
        /// Bound one-way to the hosted grid's Element, so setting it changes what the grid shows
        /// without rebuilding the grid.
        /// </summary>
        internal static readonly DependencyProperty CurrentSelectedControlProperty = DependencyProperty.Register("CurrentSelectedControl", typeof(UIElement), typeof(PropertyTableControl), new FrameworkPropertyMetadata(null));

        public UIElement CurrentSelectedControl
        {
            get { return (UIElement)GetValue(CurrentSelectedControlProperty); }
            set { SetValue(CurrentSelectedControlProperty, value); }
        }

        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(IS.Core.Tags), typeof(PropertyTableControl), new UIPropertyMetadata(null));

        public IS.Core.Tags Tags 
        {
            get { return (IS.Core.Tags)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Identifies the data the current grid belongs to; an incoming change-property-control
        /// event with a different ID rebuilds the grid.
        /// </summary>
        public static readonly DependencyProperty VMDataIDProperty = DependencyProperty.Register("VMDataID", typeof(Guid), typeof(PropertyTableControl), new UIPropertyMetadata(Guid.Empty));

        public Guid VMDataID 
        {
            get { return (Guid)GetValue(VMDataIDProperty); }
            set { SetValue(VMDataIDProperty, value); }
        }


        /// <summary>
        /// Compared with incoming palette-selection events; only events carrying an equal ID change
        /// the selection.
        /// </summary>
        public static readonly DependencyProperty CustomFacePlateIDProperty = DependencyProperty.Register("CustomFacePlateID", typeof(Guid), typeof(PropertyTableControl), new UIPropertyMetadata(Guid.Empty));
        public Guid CustomFacePlateID
        {
            get { return (Guid)GetValue(CustomFacePlateIDProperty); }
            set { SetValue(CustomFacePlateIDProperty, value); }
        }

        #endregion

        #region Constructor

        public PropertyTableControl()
        {
            this.InitializeComponent();
            this.SetValue(IS.Core.AOTHelpProvider.HelpIdProperty, "44");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Bindings are cleared while Content still holds the grid, since ClearBinding finds the
        /// grid through Content; the grid is dropped afterwards.
        /// </summary>
        public void Closing()
        {
            ClearBinding();
            EventAggregator.GetEvent<AspenTech.AspenOperatorTraining.Infrastructure.AOTChangePropertyControlEvent>().Unsubscribe(UpdatePropertyGridControl);
            EventAggregator.GetEvent<AspenTech.AspenOperatorTraining.Infrastructure.AOTUpdatePaletteSelCtrlEvent>().Unsubscribe(UpdateCurrentSelCtrl);
            this.Content = null;
        }

        public void SubscribeEvents()
        {
            if (EventAggregator == null) { return; }
            EventAggregator.GetEvent<AspenTech.AspenOperatorTraining.Infrastructure.AOTChangePropertyControlEvent>().Subscribe(UpdatePropertyGridControl);
            EventAggregator.GetEvent<AspenTech.AspenOperatorTraining.Infrastructure.AOTUpdatePaletteSelCtrlEvent>().Subscribe(UpdateCurrentSelCtrl);
        }

        /// <summary>
        /// The editor grid is bound to Project, Screens and the selected control, the sequencer
        /// grid to Tags and the selected control. Because this control is the binding source, later
        /// changes to those properties flow into the hosted grid.
        /// </summary>
        public void IniPropertyGridControl()
        {
            if (!IsSequencer)
            {
                var _propertyGrid = new ISEditorPropertyGrid();
                this.Content = _propertyGrid;
                UnityContainer.BuildUp(_propertyGrid);
                _propertyGrid.SetBinding(ISEditorPropertyGrid.ProjectProperty, new Binding() { Path = new PropertyPath("Project"), Source = this, Mode = BindingMode.OneWay });
                _propertyGrid.SetBinding(ISEditorPropertyGrid.ScreensProperty, new Binding() { Path = new PropertyPath("Screens"), Source = this, Mode = BindingMode.OneWay });
                _propertyGrid.SetBinding(ISPropertyGrid.ElementProperty, new Binding() { Path = new PropertyPath("CurrentSelectedControl"), Source = this, Mode = BindingMode.OneWay });
            }
            else
            {
                var _propertyGrid = new ISSequencerPropertyGrid();
                this.Content = _propertyGrid;
                UnityContainer.BuildUp(_propertyGrid);
                _propertyGrid.SetBinding(ISSequencerPropertyGrid.TagsProperty, new Binding() { Path = new PropertyPath("Tags"), Source = this, Mode = BindingMode.OneWay });
                _propertyGrid.SetBinding(ISPropertyGrid.ElementProperty, new Binding() { Path = new PropertyPath("CurrentSelectedControl"), Source = this, Mode = BindingMode.OneWay });
            }


        }

        /// <summary>
        /// Rebuilds when mode or ID differs. Example: current IsSequencer false with ID A, event
        /// with IsSequencer true and ID A: old bindings are cleared while IsSequencer is still
        /// false, the arguments are copied in, and a sequencer grid is created. When both match,
        /// only a missing selected control is filled in; an existing selection is kept.
        /// </summary>
        public void UpdatePropertyGridControl(AspenTech.AspenOperatorTraining.Infrastructure.AOTChangePropertyControlEventArgs args)
        {
            if (this.IsSequencer != args.IsSequencer || !this.VMDataID.Equals(args.DataID))
            {
                ClearBinding();
                this.IsSequencer = args.IsSequencer;
                this.Content = null;
                this.Project = args.Project;
                // The as cast leaves Screens null if the event carries a collection of another
                // type.
                this.Screens = args.Screens as ObservableCollection<ISScreen>;
                this.CurrentSelectedControl = args.CurrentSelectedControl;
                this.Tags = args.Tags;
                this.VMDataID = args.DataID;
                IniPropertyGridControl();
            }
            else if (this.VMDataID.Equals(args.DataID))
            {
                // if current selected control is null, reset it
                if (CurrentSelectedControl == null && args.CurrentSelectedControl != null)
                {
                    CurrentSelectedControl = args.CurrentSelectedControl;
                }
            }
        }

        /// <summary>
        /// Depends on IsSequencer matching the grid actually in Content; this is why
        /// UpdatePropertyGridControl calls it before changing IsSequencer.
        /// </summary>
        private void ClearBinding()
        {
            if (!IsSequencer)
            {
                BindingOperations.ClearAllBindings(this.Content as ISEditorPropertyGrid);
            }
            else
            {
                BindingOperations.ClearAllBindings(this.Content as ISSequencerPropertyGrid);
            }
        }

        /// <summary>
        /// Applies only when the selection differs and the event's CustomFacePlateID equals this
        /// control's, so controls with other faceplate IDs ignore the event.
        /// </summary>
        public void UpdateCurrentSelCtrl(AspenTech.AspenOperatorTraining.Infrastructure.AOTUpdatePaletteSelCtrlEventArgs args)
        {
            if (this.CurrentSelectedControl != args.CurrentSelectedControl && this.CustomFacePlateID == args.CustomFacePlateID)
            {
                this.CurrentSelectedControl = args.CurrentSelectedControl;
            }
        }

        #endregion
    }
}
