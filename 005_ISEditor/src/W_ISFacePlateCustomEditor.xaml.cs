/*
 * Dialog for editing a custom faceplate's content in an embedded EditorControl. The constructor
 * builds the editor in code and places it in the grid. On Loaded, the editor gets its dependencies
 * from the Unity container and the window's Project. Setting FacePlate loads its content into the
 * editor, and Ok_Click serializes the first canvas tab back into FacePlate.FacePlateContent,
 * clears IsCancelled and closes.
 */
using IS.Controls;
using IS.Core;
using IS.Helper.Localisation;
using Microsoft.Practices.Composite.Events;
using Unity;
using System.ComponentModel;
using System.IO.Packaging;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace IS.Editor
{
    /// <summary>
    /// Interaction logic for W_ISFacePlateCustomEditor.xaml
    /// </summary>
    public partial class W_ISFacePlateCustomEditor : GlassWindow
    {
        /// <summary>
        /// IsCancelled starts as true and only Ok_Click sets it to false, so closing the window any
        /// other way reports a cancel.
        /// </summary>
        public static readonly DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(W_ISFacePlateCustomEditor), new UIPropertyMetadata(true));
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(Tags), typeof(W_ISFacePlateCustomEditor), new UIPropertyMetadata(null, null, null));
        /// <summary>
        /// Internal, unlike the other properties; its change callback loads the faceplate into the
        /// editor.
        /// </summary>
        internal static readonly DependencyProperty FacePlateProperty = DependencyProperty.Register("FacePlate", typeof(FacePlate_Custom), typeof(W_ISFacePlateCustomEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnFacePlateChanged), null));
        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register("Project", typeof(Project), typeof(W_ISFacePlateCustomEditor), new UIPropertyMetadata(null, null, null));

        EditorControl PART_Editor;

        public W_ISFacePlateCustomEditor()
        {
            this.InitializeComponent();

            // adding help file id
            this.SetValue (AOTHelpProvider.HelpIdProperty, "8");

            // The editor is created in code and placed in row 0 of the grid with a top margin of
            // 5.
            PART_Editor = new EditorControl();
            PART_Editor.Margin = new Thickness(0, 5, 0, 0);
            Part_Grid.Children.Add (PART_Editor);
            Grid.SetRow(PART_Editor, 0);
            this.Loaded += new RoutedEventHandler (W_ISFacePlateCustomEditor_Loaded);
            this.Closing += new CancelEventHandler (W_ISFacePlateCustomEditor_Closing);
        }

        

        void W_ISFacePlateCustomEditor_Closing(object sender, CancelEventArgs e)
        {
            if (PART_Editor != null)
            { 
                PART_Editor = null;
            }
        }


        /// <summary>
        /// BuildUp fills the editor's dependencies only when a container was injected into this
        /// window. Project and IsCustomFacePlate are set on every load.
        /// </summary>
        void W_ISFacePlateCustomEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (UnityContainer != null)
            {
                UnityContainer.BuildUp(PART_Editor);
            }
            PART_Editor.Project = Project;
            PART_Editor.IsCustomFacePlate = true;
        }
       

        #region Overrides of FrameworkElement

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LanguageDescriptor.Translate(this);
        }

        #endregion

        /// <summary>
        /// Unity container for DI and BuildUp
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }


        public bool IsCancelled
        {
            get { return (bool)this.GetValue(IsCancelledProperty); }
            set { this.SetValue(IsCancelledProperty, value); }
        }
        public Tags Tags
        {
            get { return (Tags)this.GetValue(TagsProperty); }
            set { this.SetValue(TagsProperty, value); }
        }

        public FacePlate_Custom FacePlate
        {
            get { return (FacePlate_Custom)GetValue(FacePlateProperty); }
            set { SetValue(FacePlateProperty, value); }
        }

        private static void OnFacePlateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((W_ISFacePlateCustomEditor)d).OnFacePlateChange(e);
        }
        /// <summary>
        /// Project is read at the moment FacePlate changes, so setting Project before FacePlate
        /// gives LoadContent a project. A null FacePlate loads nothing.
        /// </summary>
        internal void OnFacePlateChange(DependencyPropertyChangedEventArgs e)
        {
            if (FacePlate != null)
            {
                PART_Editor.LoadContent (FacePlate.FacePlateContent, Project);
            }
        }

        public Project Project
        {
            get { return (Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        /// <summary>
        /// Takes the first item of the editor tab and, if it is an ISEditorTabItemCanvas,
        /// serializes it as the new faceplate content. If the container holds no ISEditorTab, or
        /// the item is of another type, the method returns without closing and IsCancelled stays
        /// true.
        /// </summary>
        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ISEditorTab control = PART_Editor.PART_Editor_Container.Content as ISEditorTab;
            if (control == null)
                return;
            var controlItem = ((ItemsControl)control).Items[0];
            ISEditorTabItemCanvas tabItemCanvas = controlItem as ISEditorTabItemCanvas;
            if (tabItemCanvas == null)
                return;

            StringBuilder controlContent = new StringBuilder();
            tabItemCanvas.Serialize(controlContent);

            FacePlate.FacePlateContent = controlContent.ToString();
            IsCancelled = false;
            this.Close();
        }

        /// <summary>
        /// Closes without touching FacePlate, so IsCancelled stays true.
        /// </summary>
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
