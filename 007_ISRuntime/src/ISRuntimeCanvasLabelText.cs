/*
 * Runtime text label that shows a tag's live display value and saves its own layout as a
 * `LabelText` XML element. SetVariables resolves the tags through the shared setter. It then binds
 * the inner text block to the tag's DisplayValue and, when the project's globals allow it, copies
 * the tag's tooltip. OnPropertyChanged rebuilds the whole element after any change to a listed
 * property, but calls UpdateDataItem only when the helper reports that property differs from the
 * stored data. Sizes and positions are saved as fractions of the canvas's actual size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Text;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using System.Windows.Media;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeCanvasLabelText : ISCanvasLabelText, IISCanvasShapeSetter
    {
        /// <summary>
        /// Kept so SetVariables can read the project-wide tooltip switch.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Only dependency properties with these exact names cause re-serialization; changes to any
        /// other property are ignored by OnPropertyChanged.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>() { "Width", "Height", "X", "Y", "Foreground", "Background", "HysysTag", "Format", "Text", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "TextAlign" };

        public ISRuntimeCanvasLabelText(Project p)
        {
            this._project = p;
            // The Viewbox holding the text is right aligned, so when it ends up narrower than the
            // label it sits against the right edge.
            this._Viewbox.HorizontalAlignment = HorizontalAlignment.Right;
        }

        // *************************
        //    Override de metodos
        // *************************

        #region OVERRIDE DE METODOS

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // UnloadedPending changes return before any XML is built.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder builder = new StringBuilder();
                this.Serialize(builder);
                string xml = builder.ToString();
                // The freshly built XML is checked against the data item's current Data for the
                // changed property, so an unchanged value causes no UpdateDataItem call.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xml))
                {
                    this.UpdateDataItem(xml);
                }

            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // A missing canvas or one with zero actual size divides by 1, which avoids division by
            // zero. For example, width 200 on an 800-wide canvas saves 0.25, while a canvas not
            // yet laid out saves the raw 200.
            double cw = (this.Canvas == null) ? 1 : this.Canvas.ActualWidth;
            double ch = (this.Canvas == null) ? 1 : this.Canvas.ActualHeight;

            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;

            string folderpath = null;

            if (this.Canvas is ISProjectCanvas)
            {
                // Brushes are serialized with the project's temp images folder only on a project
                // canvas; elsewhere folderpath stays null.
                folderpath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            // Placeholders are out of order: ShapeName is 11, FontFamily 12 and TextAlign 13. Text
            // and ShapeName pass through special-character conversion, but Format, FontFamily and
            // TextAlign are written as they are. The Tag attribute holds HysysTag's ID, or is
            // empty when there is no tag.
            sb.AppendLine(string.Format("<LabelText Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{11}\" Foreground=\"{4}\" Background=\"{5}\" Tag=\"{6}\" Format=\"{7}\" Content=\"{8}\" FontAutoSize=\"{9}\" FontSize=\"{10}\" FontFamily=\"{12}\" TextAlign=\"{13}\" />",
            (this.Width / cw).ToString(CultureInfo.InvariantCulture), (this.Height / ch).ToString(CultureInfo.InvariantCulture), (this.X / cw).ToString(CultureInfo.InvariantCulture), (this.Y / ch).ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.Foreground, folderpath), Injection.Serialize(this.Background, folderpath), (this.HysysTag == null ? "" : this.HysysTag.ID.ToString()), this.Format, Injection.ChangeSpecialCharacters(this.Text, true), this.FontAutoSize.ToString(), this.FontSize.ToString(CultureInfo.InvariantCulture), Injection.ChangeSpecialCharacters(this.ShapeName, true), this.FontFamily, this.TextAlign));
        }

        protected override ISScreen GetScreen(string name)
        {
            // Returns null for every name.
            return null;
        }

        #endregion OVERRIDE METODOS

        #region OBTENCION DE VARIABLES

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            if (this.HysysTag is Variable)
            {
                // The one-way binding makes the text follow DisplayValue on the tag. It is set up
                // only when HysysTag resolved to a Variable.
                this._TextBlock.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("DisplayValue"), Source = this.HysysTag, Mode = BindingMode.OneWay });
            }

            // The tooltip is replaced only when the global switch is on and the tag's tooltip is
            // not blank; otherwise any existing tooltip stays.
            if (_project.Globals.Tooltip && this.HysysTag is Variable)
            {
                string tooltip = this.HysysTag.Tooltip;
                if (!string.IsNullOrWhiteSpace(tooltip))
                {
                    this.ToolTip = tooltip;
                }
            }
        }

        #endregion OBTENCION DE VARIABLES

        #region OBTENCION DE ALARMAS

        /// <summary>
        /// Empty body, so alarms have no effect on this label.
        /// </summary>
        public void SetAlarms(AlarmVariables alarms)
        {
        }

        #endregion OBTENCION DE ALARMAS
    }
}
