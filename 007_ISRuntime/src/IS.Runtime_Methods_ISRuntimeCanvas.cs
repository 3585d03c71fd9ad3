/*
 * Runtime drawing surface for a project. The constructor fills the palette from the executing
 * assembly. It then binds Screens one way to the Screens of the nearest enclosing
 * ISRuntimeTabItemCanvas, so this canvas follows the tab's screen list without keeping a copy of
 * its own.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;


using IS.Controls;
using IS.Core;
using IS.Helper;
using IS.Communication;

using Microsoft.Practices.Composite.Presentation.Events;

using Unity;
using Microsoft.Practices.Composite.Events;
using AspenTech.AspenOperatorTraining.Infrastructure;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace IS.Runtime
{
    /// <summary>
    /// Contains the screen graphics.
    /// </summary>
    public class ISRuntimeCanvas : ISProjectCanvas
    {
        #region public properties

        /// <summary>
        /// The default is null, and Screens stays null until the binding set in the constructor
        /// finds an ISRuntimeTabItemCanvas ancestor.
        /// </summary>
        public static readonly DependencyProperty ScreensProperty =
            DependencyProperty.Register(
            "Screens",
            typeof(ObservableCollection<ISScreen>),
            typeof(ISRuntimeCanvas),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The screens.
        /// </summary>
        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)this.GetValue(ScreensProperty); }
            set { this.SetValue(ScreensProperty, value); }
        }

        #endregion

        #region Private Fields
        #endregion

        #region Constructor
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ISRuntimeCanvas(Project project)
            : base(project)
        {
            var palette = new AOTPalette();
            palette.Initialise(Assembly.GetExecutingAssembly());
            base.PaletteItems = palette.PaletteItems;

            _project = project;

            // FindAncestor resolves only once this canvas sits inside an ISRuntimeTabItemCanvas in
            // the visual tree, and until then Screens keeps its null default. OneWay means changes
            // flow only from the tab to this canvas.
            base.SetBinding(ScreensProperty, new Binding("Screens") { RelativeSource= new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ISRuntimeTabItemCanvas) }, Mode= BindingMode.OneWay });
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
