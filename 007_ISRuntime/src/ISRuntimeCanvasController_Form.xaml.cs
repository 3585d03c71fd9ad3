/*
 * Backs a form for a runtime controller element. It offers the Auto, Manual and Off modes, plus
 * Cascade when the faceplate includes it, and keeps CurrentMode in step with the faceplate's Mode
 * and Mode2 variables. When either variable's value changes, the more recently stamped one sets
 * CurrentMode. When CurrentMode changes, the mode is written to the Mode variable and the output
 * slider and text box are locked or unlocked. The element constructor subscribes to both
 * variables, and Dispose removes those subscriptions and clears Element.
 */
using IS.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISRuntimeCanvasController_Form.xaml
    /// </summary>
    public partial class ISRuntimeCanvasController_Form : UserControl, IDisposable
    {
        #region Properties and Events

        /// <summary>
        /// The controller element whose faceplate variables this form reads and writes. It is null
        /// after the default constructor or after Dispose, and every faceplate access checks it
        /// first.
        /// </summary>
        public static readonly DependencyProperty ElementProperty = DependencyProperty.Register("Element", typeof(ISRuntimeCanvasController), typeof(ISRuntimeCanvasController_Form), new UIPropertyMetadata(null));
        public ISRuntimeCanvasController Element
        {
            get { return (ISRuntimeCanvasController)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }

        /// <summary>
        /// Defaults to Auto, so the callback fires on construction only when the first mode read
        /// differs from Auto.
        /// </summary>
        public static readonly DependencyProperty CurrentModeProperty = DependencyProperty.Register("CurrentMode", typeof(ControllerModeTypes), typeof(ISRuntimeCanvasController_Form), new FrameworkPropertyMetadata(ControllerModeTypes.Auto, FrameworkPropertyMetadataOptions.None, OnCurrentModeChanged));
        public ControllerModeTypes CurrentMode
        {
            get { return (ControllerModeTypes)GetValue(CurrentModeProperty); }
            set { SetValue(CurrentModeProperty, value); }
        }
        /// <summary>
        /// Control Value Changed event
        /// </summary>
        private static void OnCurrentModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISRuntimeCanvasController_Form).OnCurrentModeChange(e);
        }
        /// <summary>
        /// Control Value Changed event
        /// </summary>
        public void OnCurrentModeChange(DependencyPropertyChangedEventArgs e)
        {
            // Writes the mode as an integer to the Mode variable only, never to Mode2. This also
            // runs when ChangeCurrentMode sets CurrentMode from a variable, so a mode read from
            // Mode2 becomes Mode's pending value.
            if (Element != null && Element.FacePlate != null && Element.FacePlate.Mode is Variable)
                (Element.FacePlate.Mode as Variable).Value_ToSave = (int)CurrentMode;

            ChangeMode();
        }

        public static readonly DependencyProperty ModesProperty = DependencyProperty.Register("Modes", typeof(List<ControllerModeTypes>), typeof(ISRuntimeCanvasController_Form), new UIPropertyMetadata(null));
        public List<ControllerModeTypes> Modes
        {
            get { return (List<ControllerModeTypes>)GetValue(ModesProperty); }
            set { SetValue(ModesProperty, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ISRuntimeCanvasController_Form()
        {
            InitializeComponent();
            // The default constructor leaves the list empty; the element constructor fills it.
            Modes = new List<ControllerModeTypes>();
        }

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="element"></param>
        public ISRuntimeCanvasController_Form(ISRuntimeCanvasController element)
        : this()
        {
            // Element must be set before ChangeCurrentMode and ChangeMode run, because both read
            // it.
            Element = element;

            // Clear keeps the list instance created by the default constructor and refills it.
            // Cascade is appended last, and only when the faceplate includes it.
            Modes.Clear();
            Modes.Add(ControllerModeTypes.Auto);
            Modes.Add(ControllerModeTypes.Manual);
            Modes.Add(ControllerModeTypes.Off);

            if (element != null && element.FacePlate != null)
            {
                // Both mode variables notify this form; Dispose removes these same handlers.
                if (element.FacePlate.Mode is Variable)
                    (element.FacePlate.Mode as Variable).PropertyChanged += Mode_PropertyChanged;

                if (element.FacePlate.Mode2 is Variable)
                    (element.FacePlate.Mode2 as Variable).PropertyChanged += Mode_PropertyChanged;

                if (element.FacePlate.IncludeCascadeMode)
                    Modes.Add(ControllerModeTypes.Cascade);
            }

            // The current mode is read first and locking applied after it. ChangeMode is called
            // here as well because the CurrentMode callback runs only when the value actually
            // changes.
            ChangeCurrentMode();
            ChangeMode();
        }

        /// <summary>
        /// Change the mode to actual mode
        /// </summary>
        private void ChangeCurrentMode()
        {
            if (Element != null && Element.FacePlate != null)
            {
                var v1 = Element.FacePlate.Mode as Communication.Variable;
                var v2 = Element.FacePlate.Mode2 as Communication.Variable;

                if (v1 != null && v2 != null)
                {
                    // The more recently stamped variable wins, and Mode wins on equal timestamps.
                    // For example, if Mode was stamped before Mode2, Mode2's value is used.
                    if (v2.Timestamp > v1.Timestamp)
                        CurrentMode = (ControllerModeTypes)Helper.Injection.ConvertTo<int>(v2.Value);
                    else
                        CurrentMode = (ControllerModeTypes)Helper.Injection.ConvertTo<int>(v1.Value);
                }
                else if (v1 != null)
                    CurrentMode = (ControllerModeTypes)Helper.Injection.ConvertTo<int>(v1.Value);
                else if (v2 != null)
                    CurrentMode = (ControllerModeTypes)Helper.Injection.ConvertTo<int>(v2.Value);

                // Forces the mode selector to re-read CurrentMode even when the value did not
                // change.
                PART_Mode.GetBindingExpression(Selector.SelectedItemProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// Change the interactions as the Controller Mode
        /// </summary>
        private void ChangeMode()
        {
            // An OP Variable whose status ranks below Good locks the output whatever the mode;
            // when there is no OP Variable, the mode alone decides.
            if (Element != null && Element.FacePlate != null && Element.FacePlate.OP is Variable && ((int)(Element.FacePlate.OP as Variable).Status < (int)VariableStatus.Good))
            {
                PART_Controller.PART_Slider_OP.IsEnabled = false;
                PART_Controller.PART_Text_OP.IsReadOnly = true;
                return;
            }

            // Only Manual unlocks the output.
            switch (CurrentMode)
            {
                case ControllerModeTypes.Manual:
                    PART_Controller.PART_Slider_OP.IsEnabled = true;
                    PART_Controller.PART_Text_OP.IsReadOnly = false;
                    break;

                // Any other value, such as an integer with no matching mode, hits no case and
                // leaves both controls as they were.
                case ControllerModeTypes.Auto:
                case ControllerModeTypes.Off:
                case ControllerModeTypes.Cascade:
                    PART_Controller.PART_Slider_OP.IsEnabled = false;
                    PART_Controller.PART_Text_OP.IsReadOnly = true;
                    break;
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Removes the handlers added by the element constructor, so the variables stop calling
            // into this form.
            if (Element != null && Element.FacePlate != null)
            {
                if (Element.FacePlate.Mode is Variable)
                    (Element.FacePlate.Mode as Variable).PropertyChanged -= Mode_PropertyChanged;

                if (Element.FacePlate.Mode2 is Variable)
                    (Element.FacePlate.Mode2 as Variable).PropertyChanged -= Mode_PropertyChanged;
            }

            // Clearing Element makes a second Dispose call do nothing.
            Element = null;
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Slider value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            if (slider == null)
                return;

            var v = slider.Tag as Variable;

            if (v == null)
                return;

            // Any slider tagged with a Variable passes on every value change, including changes
            // the user did not make, because there is no mouse-capture check here.
            v.SetValue(slider.Value);
        }

        /// <summary>
        /// Update value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;

            if (txt == null)
                return;

            var v = txt.Tag as Variable;

            if (v == null)
                return;

            // Passes the text as typed; the TextBox's Tag must hold the Variable to update.
            v.SetValue(txt.Text);
        }

        /// <summary>
        /// Faceplate value changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes re-read the mode. The handler serves both Mode and Mode2, and
            // ChangeCurrentMode reads both variables, so the sender is not needed.
            if (e.PropertyName == "Value")
            {
                ChangeCurrentMode();
            }
        }
        #endregion

        private void PART_Controller_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
