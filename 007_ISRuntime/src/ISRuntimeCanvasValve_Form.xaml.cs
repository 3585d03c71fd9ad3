/*
 * Provides a faceplate control for a runtime valve. It shows and edits the valve's fail state and
 * sends open, close and open-percent commands through the valve's FacePlate tags. Setting Element
 * reads the FailState tag into HasFailed. Changing HasFailed writes 1 or 0 back through
 * Value_ToSave only when the tag differs, so the initial read does not echo a write. The buttons
 * write the configured open or close value to OpenCloseAction, and Return in a text box sends its
 * text to OpenPercent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IS.Communication;
using IS.Controls;
using IS.Helper;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISRuntimeCanvasValve_Form.xaml
    /// </summary>
    public partial class ISRuntimeCanvasValve_Form : UserControl, System.IDisposable
    {
        public static readonly DependencyProperty ElementProperty =
            DependencyProperty.Register("Element", typeof(ISRuntimeCanvasValve), typeof(ISRuntimeCanvasValve_Form),
                                         new FrameworkPropertyMetadata((ISRuntimeCanvasValve)null, OnElementChanged));
        
        public static readonly DependencyProperty HasFailedProperty =
            DependencyProperty.Register("HasFailed", typeof(bool), typeof(ISRuntimeCanvasValve_Form),
                                         new FrameworkPropertyMetadata((bool)false, OnHasFailedChanged));


        private static void OnElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISRuntimeCanvasValve_Form)d).OnElementChange(e);
        }

        public void OnElementChange(DependencyPropertyChangedEventArgs e)
        {
            // Only a value of exactly 1 counts as failed; 0 or 2 both give false.
            if (Element != null && Element.FacePlate.FailState is Variable)
            {
                Variable var = (Element.FacePlate.FailState as Variable);

                // This assignment triggers OnHasFailedChange, which finds the tag already matching
                // and writes nothing.
                this.HasFailed = var.Value.ConvertTo<double>() == 1;
            }
        }

        public ISRuntimeCanvasValve_Form()
        {
            InitializeComponent();
        }

        public ISRuntimeCanvasValve_Form(ISRuntimeCanvasValve element)
            : this()
        {
            Element = element;
        }

        public ISRuntimeCanvasValve Element
        {
            get { return (ISRuntimeCanvasValve)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }

        private static void OnHasFailedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISRuntimeCanvasValve_Form)d).OnHasFailedChange(e);
        }

        public void OnHasFailedChange(DependencyPropertyChangedEventArgs e)
        {
            if (Element != null && Element.FacePlate.FailState is Variable)
            {
                Variable var = (Element.FacePlate.FailState as Variable);
                double val = HasFailed ? 1 : 0;
                // E.g. HasFailed true with the tag at 1 writes nothing; with the tag at 0,
                // Value_ToSave becomes 1.
                if (var.Value.ConvertTo<double>() != val)
                    var.Value_ToSave = val;
            }
            
        }

      

        public bool HasFailed
        {
            get { return (bool)GetValue(HasFailedProperty); }
            set { SetValue(HasFailedProperty, value); }
        }

        public void Dispose()
        {
            // Clearing Element releases the valve; OnElementChange then does nothing because
            // Element is null.
            Element = null;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if(Element == null || Element.FacePlate == null)
                return;

            Variable v = Element.FacePlate.OpenCloseAction as Variable;
            if (v == null)
                return;

            // Open and close write to the same OpenCloseAction tag and differ only in the value
            // sent.
            v.Value_ToSave = Element.FacePlate.OpenActionValue;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Element == null || Element.FacePlate == null)
                return;

            Variable v = Element.FacePlate.OpenCloseAction as Variable;
            if (v == null)
                return;

            v.Value_ToSave = Element.FacePlate.CloseActionValue;

        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return submits; the raw text is handed to SetValue, which does any conversion.
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                if (tb == null || Element == null || Element.FacePlate == null)
                    return;

                Variable v = Element.FacePlate.OpenPercent as Variable;
                if (v == null)
                    return;

                v.SetValue(tb.Text);
            }
        }
    }
}
