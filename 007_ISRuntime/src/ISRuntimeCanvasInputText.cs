/*
 * Runtime text box shape that shows a variable's display value, writes edits back to it, and keeps
 * its stored XML description in step with its own property changes. In the runtime window, typed
 * text goes to the variable on Return or when focus is lost, and Escape restores the variable's
 * current display value. In the edit window, focusing the box opens an input dialog instead.
 * SetVariables passes the shape to ISCanvasShapeSetter.SetVariables and then binds Text to
 * HysysTag and, unless the shape is read-only, binds IsReadOnly as well. A change to any listed
 * property reserializes the shape and updates the data item only when that property's serialized
 * value differs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeCanvasInputText : ISCanvasInputText, IISCanvasShapeSetter
    {
        #region Properties
        /// <summary>
        /// True from GotFocus until LostFocus or an Escape key press.
        /// </summary>
        private bool isediting;
        private Project _project;
        #endregion

        #region Properties
        /// <summary>
        /// Dependency property names that make OnPropertyChanged reserialize the shape; HysysTag is
        /// mapped there to the Tag attribute written by Serialize.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string> { "Width","Height","Foreground","Background","HysysTag","Format","FontSize","IsReadOnly","ShapeName",
                "FontFamily", "TextAlign", "X", "Y"};
        #endregion

        #region Constructors
        public ISRuntimeCanvasInputText(Project p)
        {
            _project = p;
            // GotFocus is attached only in the edit window, so dialog-based editing never happens
            // at runtime; the other three handlers are attached in both modes.
            if (_project.Globals.EditWindow)
            {
                GotFocus += ISRuntimeCanvasInputText_GotFocus;
            }
            LostFocus += ISRuntimeCanvasInputText_LostFocus;
            KeyDown += ISRuntimeCanvasInputText_KeyDown;
            TextChanged += ISRuntimeCanvasInputText_TextChanged;
        }
        #endregion

        #region Functions
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        /// <summary>
        /// Writes the current Text to the variable and logs it; returns at once when HysysTag is
        /// not a Variable, which includes null.
        /// </summary>
        private void SetValue()
        {
            var _this = this;
            if (!(HysysTag is Variable)) return;
            var v = HysysTag as Variable;
            v.SetValue(_this.Text);
            Logs.CurrentLog.AddNew(string.Format("GUI: Variable {0} value {1}", v.Name, _this.Text), LogType.INFO);
        }
        private void ISRuntimeCanvasInputText_LostFocus(object sender, RoutedEventArgs e)
        {
            // In the edit window the value is set through the dialog in Edit, so losing focus does
            // not write the text.
            if (!_project.Globals.EditWindow)
            {
                SetValue();
            }
            isediting = false;
        }
        /// <summary>
        /// Restores Text to the variable's current value as formatted by GetDisplayValue, assigning
        /// only when that differs from the shown text.
        /// </summary>
        private void UndoValue()
        {
            if (!(HysysTag is Variable)) return;
            var v = HysysTag as Variable;
            var n = v.GetDisplayValue(v.Value);
            if(n != Text)  Text = n;
        }

        private void Edit()
        {
            if (!(HysysTag is Variable)) return;
            var v = HysysTag as Variable;

            // The input box is titled with the variable name and prefilled with the current text;
            // the value is written only when the dialog's result is true.
            var dlgInput = new ISInputBox(v.Name, "Edit value", Text);
            if (!dlgInput.result) return;
            v.SetValue(dlgInput.value);
        }

        /// <summary>
        /// Selects the whole text of the TextBox that raised the event and ignores events from any
        /// other source.
        /// </summary>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }

        private void ISRuntimeCanvasInputText_GotFocus(object sender, RoutedEventArgs e)
        {
            isediting = true;
            if (_project.Globals.EditWindow)
            {
                if (IsReadOnly == false)
                {
                    Edit();
                    // Focus moves to the canvas right after the dialog, so the next click on the
                    // box raises GotFocus again and reopens the dialog.
                    Canvas.Focus();
                }
            }
        }

        private void ISRuntimeCanvasInputText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UndoValue();
                // LostFocus is detached while focus moves to the canvas so the restored value is
                // not written back through SetValue, then it is reattached at once.
                LostFocus -= ISRuntimeCanvasInputText_LostFocus;
                Canvas.Focus();
                LostFocus += ISRuntimeCanvasInputText_LostFocus;
                isediting = false;
            }
            else if (e.Key == Key.Return)
            {
                SetValue();
                // Marking Return as handled stops the key from being processed any further after
                // the value is written.
                e.Handled = true;
            }
        }

        /// <summary>
        /// If the text parses as exactly -32767 it is replaced with an empty string, and if it
        /// parses as exactly -32768 it is replaced with "#". Text that is not a whole number makes
        /// Parse throw, and the empty catch ignores it. The replacement raises TextChanged again,
        /// but neither "" nor "#" parses, so the loop stops there.
        /// </summary>
        private void ISRuntimeCanvasInputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int value = Int32.Parse(Text);

                if (value == -32767)
                {
                    Text = "";
                }

                if (value == -32768)
                {
                    Text = "#";
                }
            }
            catch { }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // UnloadedPending changes are skipped before any serialization work is done.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;

            if (PropertyNames.Contains(e.Property.Name))
            {
                var sb = new System.Text.StringBuilder();
                Serialize(sb);
                string newData = sb.ToString();

                AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
                var proName = e.Property.Name;
                // Serialize writes HysysTag under the attribute name Tag, so the comparison has to
                // look up that name.
                if (string.Equals(e.Property.Name, "HysysTag")) proName = "Tag";
                // UpdateDataItem runs only when this one attribute differs between the stored data
                // and the fresh XML.
                bool ret = _AOTXmlDataHelper.IsDifferentPropertyValue(proName, DataItem.Data, newData);
                if (ret)
                {
                    UpdateDataItem(newData);
                }
            }
        }

        /// <summary>
        /// Writes one self-closing InputText element. Width and X are divided by the canvas actual
        /// width, and Height and Y by its height, so they are stored as fractions; for example, X
        /// 200 on a canvas 800 wide is written as 0.25. A missing or zero-sized canvas gives a
        /// divisor of 1, so raw values are stored. Numbers use the invariant culture, so the
        /// decimal separator does not depend on locale.
        /// </summary>
        public override void Serialize(System.Text.StringBuilder sb)
        {
            double cw = Canvas == null ? 1 : Canvas.ActualWidth;
            double ch = Canvas == null ? 1 : Canvas.ActualHeight;
            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;
            string temppath = null;
            if (Canvas is ISProjectCanvas)
            {
                var p = (Canvas as ISProjectCanvas).Project;
                if (p != null) temppath = p.TempFolderImagesPath;
            }
            // Placeholder indices do not follow attribute order: {10} is ShapeName, and {11} and
            // {12} come after IsReadOnly. Arguments must stay in index order. Tag is the variable
            // ID, or empty when there is no variable.
            sb.AppendLine(string.Format("<InputText Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{10}\" Foreground=\"{4}\" Background=\"{5}\" Tag=\"{6}\" Format=\"{7}\" FontSize=\"{8}\" IsReadOnly=\"{9}\" FontFamily=\"{11}\" TextAlign=\"{12}\" />",
                (Width / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Height / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (X / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Y / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Injection.Serialize(Foreground, temppath), Injection.Serialize(Background, temppath), HysysTag == null ? "" : HysysTag.ID.ToString(),
                Format, FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture), IsReadOnly,
                Injection.ChangeSpecialCharacters(ShapeName, true),FontFamily, TextAlign));
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);
            if (HysysTag != null)
            {
                // Two-way binding to DisplayValue; with the default TextBox trigger, the source is
                // updated when the box loses focus.
                SetBinding(TextBox.TextProperty, new Binding { Path = new PropertyPath("DisplayValue"), Source = HysysTag, Mode = BindingMode.TwoWay, NotifyOnTargetUpdated = true });
                // The status binding is added only when the shape is not set read-only, so a
                // read-only shape stays read-only whatever the variable's status is.
                if (IsReadOnly == false)
                {
                    SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding { Path = new PropertyPath("Status"), Source = HysysTag, Mode = BindingMode.OneWay, Converter = new VariableStatusConveter() });
                }
                // A tooltip is set only when the project enables tooltips, the tag is a Variable,
                // and its tooltip text is not blank.
                if (_project.Globals.Tooltip)
                {
                    if (HysysTag is Variable)
                    {
                        var t = HysysTag.Tooltip;
                        if (!string.IsNullOrWhiteSpace(t)) ToolTip = t;
                    }
                }
            }
        }

        public void SetAlarms(AlarmVariables alarms)
        {
        }

        #endregion
    }
}
