/*
 * Hosts a custom faceplate inside a WPF user control at runtime. The parameterized constructor
 * stores the faceplate in a dependency property, has the Unity container inject dependencies into
 * the embedded PART_Control, hands it the view model and then opens the faceplate content. Dispose
 * only clears the stored element.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Helper;
using Unity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IS.Communication;
using IS.Controls;

namespace IS.Runtime
{
    /// <summary>
    /// Interaktionslogik für ISRuntimeCanvasCustomFacePlate_Form.xaml
    /// </summary>
    public partial class ISRuntimeCanvasCustomFacePlate_Form : UserControl, IDisposable
    {
        /// <summary>
        /// Registered with a null default, so Element reads null until a value is set.
        /// </summary>
        public static readonly DependencyProperty ElementProperty = DependencyProperty.Register("Element", typeof(ICustomFacePlate), typeof(ISRuntimeCanvasCustomFacePlate_Form), new UIPropertyMetadata(null));

        //-------------------------------------------------------------

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ISRuntimeCanvasCustomFacePlate_Form()
        {
            InitializeComponent();
        }
        //-------------------------------------------------------------

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public ISRuntimeCanvasCustomFacePlate_Form(ICustomFacePlate element, ProjectRuntime project, CommunicationBase communication, IUnityContainer unityContainer, IAOTViewModel ViewModel)
            : this()
        {
            Element = element;

            // BuildUp runs before the view model is set and the content is opened, so
            // PART_Control's injected members are in place first.
            unityContainer.BuildUp(PART_Control);
            PART_Control.ViewModel = ViewModel;
            // Element must not be null here, since its CustomFacePlate is dereferenced.
            PART_Control.QuickOpen(project, communication, element.CustomFacePlate.FacePlateContent);
        }
        //-------------------------------------------------------------

        public void Dispose()
        {
            Element = null;
        }
        //-------------------------------------------------------------

        public ICustomFacePlate Element
        {
            // Casts the stored value back to the interface type; an unset property returns null.
            get { return (ICustomFacePlate)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }
        //-------------------------------------------------------------
    }
}
