/*
 * Implements a faceplate control that shows a process value, a setpoint and an output on a drawn
 * scale, and lets the user edit the setpoint and the output. Each side has a bound Variable plus
 * range, step, display and value properties. Changing a minimum or maximum recomputes the matching
 * step as one hundredth of the range. Dragging an ISControllerSlider, or committing text in a box,
 * writes the new value into the Variable's pending value. WidthControllerSlider turns a value
 * within a range into a length proportional to an available width.
 */
using IS.Communication;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISController.xaml
    /// </summary>
    public partial class ISController: UserControl
    {
        #region Properties and Events

        #region Process Controller Output

        /// <summary>
        /// Bound Variable for the controller output; the slider and text handlers write to it only
        /// when it is set.
        /// </summary>
        public static readonly DependencyProperty OPProperty = DependencyProperty.Register("OP", typeof(Variable), typeof(ISController), new UIPropertyMetadata(null));
        public Variable OP
        {
            get { return (Variable)GetValue(OPProperty); }
            set { SetValue(OPProperty, value); }
        }

        /// <summary>
        /// Lower end of the output range; with the default maximum of 100, the default step of 1.0
        /// is exactly one hundredth of the range.
        /// </summary>
        public static readonly DependencyProperty OPMinimumProperty = DependencyProperty.Register("OPMinimum", typeof(double), typeof(ISController), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnOPMinimumChanged));
        public double OPMinimum
        {
            get { return (double)GetValue(OPMinimumProperty); }
            set { SetValue(OPMinimumProperty, value); }
        }
        /// <summary>
        /// Control OPMinimum Changed event
        /// </summary>
        private static void OnOPMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISController).OnOPMinimumChange(e);
        }
        /// <summary>
        /// Control OPMinimum Changed event
        /// </summary>
        internal void OnOPMinimumChange(DependencyPropertyChangedEventArgs e)
        {
            // The step is one hundredth of the range with the sign ignored: min 20 and max 220
            // give 2, and min 50 and max 0 give 0.5. An empty range gives 0, and then the previous
            // step is kept.
            var step = Math.Abs((OPMaximum - OPMinimum) / 100);
            if (step > 0.0) OPStep = step;
        }

        public static readonly DependencyProperty OPMaximumProperty = DependencyProperty.Register("OPMaximum", typeof(double), typeof(ISController), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.None, OnOPMaximumChanged));
        public double OPMaximum
        {
            get { return (double)GetValue(OPMaximumProperty); }
            set { SetValue(OPMaximumProperty, value); }
        }
        /// <summary>
        /// Control OPMaximum Changed event
        /// </summary>
        private static void OnOPMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISController).OnOPMaximumChanged(e);
        }
        /// <summary>
        /// Control OPMaximum Changed event
        /// </summary>
        internal void OnOPMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same rule as the minimum callback, so the step follows whichever bound changed last.
            var step = Math.Abs((OPMaximum - OPMinimum) / 100);
            if (step > 0.0) OPStep = step;
        }

        /// <summary>
        /// Increment for the output, kept positive by the range callbacks; it starts at 1.0 to
        /// match the default 0 to 100 range.
        /// </summary>
        public static readonly DependencyProperty OPStepProperty = DependencyProperty.Register("OPStep", typeof(double), typeof(ISController), new UIPropertyMetadata(1.0));
        public double OPStep
        {
            get { return (double)GetValue(OPStepProperty); }
            set { SetValue(OPStepProperty, value); }
        }

        public static readonly DependencyProperty OPDisplayProperty = DependencyProperty.Register("OPDisplay", typeof(string), typeof(ISController), new UIPropertyMetadata(null));
        public string OPDisplay
        {
            get { return (string)GetValue(OPDisplayProperty); }
            set { SetValue(OPDisplayProperty, value); }
        }

        /// <summary>
        /// Numeric output shown by the control; it starts at 50, midway through the default range,
        /// and is refreshed from the Variable after a text commit.
        /// </summary>
        public static readonly DependencyProperty OPValueProperty = DependencyProperty.Register("OPValue", typeof(double), typeof(ISController), new UIPropertyMetadata(50.0));
        public double OPValue
        {
            get { return (double)GetValue(OPValueProperty); }
            set { SetValue(OPValueProperty, value); }
        }

        public static readonly DependencyProperty OPStatusProperty = DependencyProperty.Register("OPStatus", typeof(bool), typeof(ISController), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnOPStatusChanged));
        public bool OPStatus
        {
            get { return (bool)GetValue(OPStatusProperty); }
            set { SetValue(OPStatusProperty, value); }
        }
        /// <summary>
        /// Control OPStatus Changed Changed event
        /// </summary>
        private static void OnOPStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISController).OnOPStatusChange(e);
        }
        /// <summary>
        /// Control Status Changed event
        /// </summary>
        internal void OnOPStatusChange(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Process Controller Input

        /// <summary>
        /// Bound Variable for the process value; nothing in this class writes to it.
        /// </summary>
        public static readonly DependencyProperty PVProperty = DependencyProperty.Register("PV", typeof(Variable), typeof(ISController), new UIPropertyMetadata(null));
        public Variable PV
        {
            get { return (Variable)GetValue(PVProperty); }
            set { SetValue(PVProperty, value); }
        }

        public static readonly DependencyProperty PVValueProperty = DependencyProperty.Register("PVValue", typeof(double), typeof(ISController), new UIPropertyMetadata(0.0));
        public double PVValue
        {
            get { return (double)GetValue(PVValueProperty); }
            set { SetValue(PVValueProperty, value); }
        }

        public static readonly DependencyProperty PVDisplayProperty = DependencyProperty.Register("PVDisplay", typeof(string), typeof(ISController), new UIPropertyMetadata(null));
        public string PVDisplay
        {
            get { return (string)GetValue(PVDisplayProperty); }
            set { SetValue(PVDisplayProperty, value); }
        }

        /// <summary>
        /// Bound Variable for the setpoint, handled like the output side with its own range and
        /// step.
        /// </summary>
        public static readonly DependencyProperty SPProperty = DependencyProperty.Register("SP", typeof(Variable), typeof(ISController), new UIPropertyMetadata(null));
        public Variable SP
        {
            get { return (Variable)GetValue(SPProperty); }
            set { SetValue(SPProperty, value); }
        }

        public static readonly DependencyProperty SPMinimumProperty = DependencyProperty.Register("SPMinimum", typeof(double), typeof(ISController), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnSPMinimumChanged));
        public double SPMinimum
        {
            get { return (double)GetValue(SPMinimumProperty); }
            set { SetValue(SPMinimumProperty, value); }
        }
        /// <summary>
        /// Control SPMinimum Changed event
        /// </summary>
        private static void OnSPMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISController).OnSPMinimumChange(e);
        }
        /// <summary>
        /// Control SPMinimum Changed event
        /// </summary>
        internal void OnSPMinimumChange(DependencyPropertyChangedEventArgs e)
        {
            // Same one-hundredth rule as the output range: min 0 and max 50 give a step of 0.5,
            // and equal bounds leave SPStep unchanged.
            var step = Math.Abs((SPMaximum - SPMinimum) / 100);
            if (step > 0.0) SPStep = step;
        }

        public static readonly DependencyProperty SPMaximumProperty = DependencyProperty.Register("SPMaximum", typeof(double), typeof(ISController), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.None, OnSPMaximumChanged));
        public double SPMaximum
        {
            get { return (double)GetValue(SPMaximumProperty); }
            set { SetValue(SPMaximumProperty, value); }
        }
        /// <summary>
        /// Control SPMaximum Changed event
        /// </summary>
        private static void OnSPMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISController).OnSPMaximumChange(e);
        }
        /// <summary>
        /// Control SPMaximum Changed event
        /// </summary>
        internal void OnSPMaximumChange(DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the minimum callback, so SPStep always reflects the latest pair of bounds
            // when the range is not empty.
            var step = Math.Abs((SPMaximum - SPMinimum) / 100);
            if (step > 0.0) SPStep = step;
        }

        public static readonly DependencyProperty SPStepProperty = DependencyProperty.Register("SPStep", typeof(double), typeof(ISController), new UIPropertyMetadata(1.0));
        public double SPStep
        {
            get { return (double)GetValue(SPStepProperty); }
            set { SetValue(SPStepProperty, value); }
        }

        public static readonly DependencyProperty SPDisplayProperty = DependencyProperty.Register("SPDisplay", typeof(string), typeof(ISController), new UIPropertyMetadata(null));
        public string SPDisplay
        {
            get { return (string)GetValue(SPDisplayProperty); }
            set { SetValue(SPDisplayProperty, value); }
        }

        /// <summary>
        /// Starts at 50 and is refreshed from the SP Variable after a text commit.
        /// </summary>
        public static readonly DependencyProperty SPValueProperty = DependencyProperty.Register("SPValue", typeof(double), typeof(ISController), new UIPropertyMetadata(50.0));
        public double SPValue
        {
            get { return (double)GetValue(SPValueProperty); }
            set { SetValue(SPValueProperty, value); }
        }

        public static readonly DependencyProperty SPStatusProperty = DependencyProperty.Register("SPStatus", typeof(bool), typeof(ISController), new UIPropertyMetadata(false));
        public bool SPStatus
        {
            get { return (bool)GetValue(SPStatusProperty); }
            set { SetValue(SPStatusProperty, value); }
        }
        #endregion

        #endregion

        #region Constructor

        public ISController()
        {
            InitializeComponent();
            // The scale depends on the grid's laid-out size, so drawing waits for Loaded, when
            // ActualWidth and ActualHeight are known.
            Loaded += ISController_Loaded;
        }

        private void ISController_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = PART_Grid;

            // Loaded can fire again when the control re-enters the visual tree. Clearing first
            // stops lines from stacking up, and it removes every child of the grid.
            grid.Children.Clear();

            // The size is read once per Loaded event; the lines keep these coordinates if the grid
            // is resized later.
            var width = grid.ActualWidth;
            var height = grid.ActualHeight;
            var numberDiv = 10.0;
            // Ten equal bands: a 200-pixel grid gives bands of 20.
            var heightDivision = height / numberDiv;

            // Light grey minor ticks sit halfway through each band and span the middle 40 percent
            // of the width. This call draws the first one at half a band (10 for a 200-pixel
            // grid), and the loop adds the other nine at 30, 50 and so on up to 190.
            grid.Children.Add(AddLine(width * 0.3, heightDivision / 2, width * 0.7, heightDivision / 2, Brushes.LightGray));
            for (var i = 1; i < numberDiv; i++)
                grid.Children.Add(AddLine(width * 0.3, i * heightDivision + heightDivision / 2, width * 0.7, i * heightDivision + heightDivision / 2, Brushes.LightGray));
            // Eleven major ticks fall on the band edges, for example at 0, 20 and so on up to 200.
            // The top and bottom ticks span the full width, the midpoint tick spans 15 to 85
            // percent, and the rest match the width of the minor ticks.
            for (var i = 0; i <= numberDiv; i++)
            {
                // i is converted to double for these comparisons, and numberDiv / 2 is exactly
                // 5.0, so the midpoint test matches i = 5.
                if (i == 0 || i == numberDiv)
                    grid.Children.Add(AddLine(0, i * heightDivision, width, i * heightDivision));
                else if (i == numberDiv / 2)
                    grid.Children.Add(AddLine(width * 0.15, i * heightDivision, width * 0.85, i * heightDivision));
                else
                    grid.Children.Add(AddLine(width * 0.3, i * heightDivision, width * 0.7, i * heightDivision));
            }

            // The full-height vertical centre line is added last, so it is drawn over the
            // horizontal ticks.
            grid.Children.Add(AddLine(width / 2, 0, width / 2, height));
        }

        /// <summary>
        /// Creates a line for the scale of the controller
        /// </summary>
        /// <param name="x1">X1 Coord</param>
        /// <param name="y1">Y1 Coord</param>
        /// <param name="x2">X2 Coord</param>
        /// <param name="y2">Y2 Coord</param>
        private Line AddLine(double x1, double y1, double x2, double y2)
        {
            // Uses a black stroke by default; the method only builds the Line, and the caller adds
            // it to the grid.
            return AddLine(x1, y1, x2, y2, Brushes.Black);
        }

        /// <summary>
        /// Creates a line for the scale of the controller
        /// </summary>
        /// <param name="x1">X1 Coord</param>
        /// <param name="y1">Y1 Coord</param>
        /// <param name="x2">X2 Coord</param>
        /// <param name="y2">Y2 Coord</param>
        /// <param name="brush">Line colour</param>
        private Line AddLine(double x1, double y1, double x2, double y2, Brush brush)
        {
            // Returns a new Line with a fixed stroke thickness of 1 and no other styling.
            return new Line()
            {
                Stroke = brush,
                StrokeThickness = 1,
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2
            };
        }

        #endregion

        #region Interface Events from Numeric and Analog Controls

        #region Output

        /// <summary>
        /// Output slider value changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OP_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handler expects an ISControllerSlider, whose IsMouseCaptureWithin tells a drag
            // apart from other value changes.
            var slider = sender as ISControllerSlider;

            // Only changes made while the mouse is captured within the slider, such as a drag, are
            // written. Values that arrive through the Value1 binding are not written back to the
            // Variable's pending value.
            if (OP != null && slider.IsMouseCaptureWithin) OP.Value_ToSave = slider.Value;
        }

        /// <summary>
        /// Setpoint slider value changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SP_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as ISControllerSlider;

            // Same rule as the output: a setpoint change is stored only during a user drag, and
            // nothing is written when SP is null.
            if (SP != null && slider.IsMouseCaptureWithin) SP.Value_ToSave = slider.Value;
        }

        /// <summary>
        /// Update the OP Value
        /// </summary>
        /// <param name="tb"></param>
        private void UpdateOP(TextBox tb)
        {
            // tb is null when the event came from something other than a TextBox.
            if (tb == null) return;

            if (OP != null)
            {
                // The raw text goes to the Variable's SetValue; OPValue is then refreshed from the
                // Variable rather than parsed here.
                OP.SetValue(tb.Text);
                // OPValue changes only if the pending value ended up as a double; otherwise it
                // keeps its previous number.
                if (OP.Value_ToSave is double)
                    OPValue = Helper.Injection.ConvertTo<double>(OP.Value_ToSave);
            }
        }

        /// <summary>
        /// Update the SP Value
        /// </summary>
        /// <param name="tb"></param>
        private void UpdateSP(TextBox tb)
        {
            if (tb == null) return;

            if (SP != null)
            {
                // Same sequence as UpdateOP for the setpoint: the text goes to the Variable first,
                // then SPValue is taken from its pending value when that value is a double.
                SP.SetValue(tb.Text);
                if (SP.Value_ToSave is double)
                    SPValue = Helper.Injection.ConvertTo<double>(SP.Value_ToSave);
            }
        }

        /// <summary>
        /// Output (numeric) lost focus event, update the OP Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OP_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits its text, so pressing Enter and then leaving commits the
            // same text twice.
            UpdateOP(sender as TextBox);
        }

        /// <summary>
        /// Setpoint (numeric) lost focus event, update the SP Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SP_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateSP(sender as TextBox);
        }

        /// <summary>
        /// Output (numeric) enter key event, update the OP Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OP_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter commits without moving focus, so the user can keep editing the same box.
            if (e.Key == System.Windows.Input.Key.Return)
                UpdateOP(sender as TextBox);
        }

        /// <summary>
        /// Setpoint (numeric) enter key event, update the SP Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SP_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                UpdateSP(sender as TextBox);
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// A Slider whose Value is tied two-way to Value1, so outside bindings target Value1 while the
    /// slider's own logic keeps working on Value.
    /// </summary>
    public class ISControllerSlider : Slider
    {
        /// <summary>
        /// Starts at 0.0. Setting it moves the thumb through the binding made in the constructor,
        /// and dragging the thumb writes back here.
        /// </summary>
        public static readonly DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(double), typeof(ISControllerSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnValue1Changed));
        public double Value1
        {
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }
        /// <summary>
        /// Control Value1 Changed event
        /// </summary>
        private static void OnValue1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISControllerSlider).OnValue1Change(e);
        }
        /// <summary>
        /// Control Value1 Changed event
        /// </summary>
        internal void OnValue1Change(DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(double), typeof(ISControllerSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnValue2Changed));
        public double Value2
        {
            get { return (double)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }
        /// <summary>
        /// Control Value2 Changed event
        /// </summary>
        private static void OnValue2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISControllerSlider).OnValue2Change(e);
        }
        /// <summary>
        /// Control Value2 Changed event
        /// </summary>
        internal void OnValue2Change(DependencyPropertyChangedEventArgs e)
        {
        }

        public ISControllerSlider()
        : base()
        {
            // Values snap to ticks, so a dragged value lands on the tick grid before it reaches
            // Value1 and the change handlers.
            IsSnapToTickEnabled = true;

            // The binding source is the slider itself, so Value and Value1 stay equal in both
            // directions.
            SetBinding(Slider.ValueProperty, new System.Windows.Data.Binding
            {
                Path = new System.Windows.PropertyPath("Value1"),
                Source = this,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
        }
    }

    /// <summary>
    /// Multi-value converter that expects width, minimum, maximum and value, in that order, each as
    /// a boxed double.
    /// </summary>
    public class WidthControllerSlider : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than four values, or any value that is not a boxed double (an int or an unset
            // value fails the unboxing cast), throws an exception that is caught below.
            try
            {
                var width = (double)values[0];
                var min = (double)values[1];
                var max = (double)values[2];
                var value = (double)values[3];

                // Scales the value linearly into the width: width 200, min 0, max 100 and value 25
                // give 50. A value at min gives 0, and a value at max gives the full width.
                return width * (value - min) / (max - min);
            }
            catch (Exception)
            {
            }
            // Fallback width of 0.0 whenever the conversion throws.
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
