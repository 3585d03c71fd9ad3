/*
 * Provides a runtime arrow shape that navigates to its configured screen when clicked, and keeps
 * its XML data item in step with its geometry and action settings. A left click walks up the
 * visual tree looking for an ISRuntimeTab. Failing that, it looks for an ISTabExternalWindow whose
 * TabControl is one, and asks that tab to navigate; if neither is found, a warning is logged.
 * GetScreen resolves a screen by its ID among the runtime canvas's screens. A change to a listed
 * property re-serializes the arrow, and the data item is rewritten only when that property
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IS.Core;
using IS.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using IS.Helper;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Runtime
{
    public class ISRuntimeCanvasArrow : ISCanvasArrow, IISCanvasShapeSetter
    {
        /// <summary>
        /// Property changes named here trigger re-serialization; the names match the attributes
        /// written by Serialize.
        /// </summary>
        readonly List<string> PropertyNames = new List<string>
                                                  {
                                                      "Width", "Height", "X",
                                                      "Y", "Fill" , "Stroke", "ActionType", "ActionParameters" , 
                                                      "CenterX", "CenterY", "Angle", "Screen" , "ShapeName"
                                                  };

        public ISRuntimeCanvasArrow(Project p)
        {
            // The hand cursor marks the arrow as clickable, and the handler below performs the
            // navigation.
            this.Cursor = Cursors.Hand;
            this.MouseLeftButtonDown += new MouseButtonEventHandler(ISRuntimeCanvasArrow_MouseLeftButtonDown);
        }


        /// <summary>
        /// Starts at the visual parent, so the element itself is never returned; yields null when
        /// no ancestor is of type T.
        /// </summary>
        private T GetParent<T>(DependencyObject obj) where T : FrameworkElement
        {
            var parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                if (parent is T)
                    return (T)parent;

                parent = VisualTreeHelper.GetParent(parent);
            }
            return default(T);
        }

        void ISRuntimeCanvasArrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The nearest enclosing runtime tab is preferred over an external window.
            ISRuntimeTab _tab = GetParent<ISRuntimeTab>(this);
            
            if (_tab != null)
            {
                _tab.NavigateTo(this.Screen, false);
            }
            else
            {
                // Covers an arrow hosted in an external window, whose TabControl must be an
                // ISRuntimeTab.
                ISTabExternalWindow win = GetParent<ISTabExternalWindow>(this);
                if (win != null && win.TabControl != null && win.TabControl is ISRuntimeTab)
                {
                    _tab = win.TabControl as ISRuntimeTab;
                    _tab.NavigateTo(this.Screen, false);
                }
                else
                {
                    Logs.CurrentLog.AddNew("Navigation window has not been defined.", LogType.WARNING);
                }
            }

            // The click is marked handled in every branch, including the warning, so it does not
            // bubble further.
            e.Handled = true;

        }

        protected override ISScreen GetScreen(string name)
        {
            // An empty name or a canvas that is not an ISRuntimeCanvas gives null.
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISRuntimeCanvas))
                return null;

            // Both sides are lower-cased, so "ABC" matches an ID printing as "abc"; the first
            // match wins, and null is returned when none matches.
            return (this.Canvas as ISRuntimeCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // UnloadedPending changes return before the serialization check.
            if (e.Property.Name.Equals("UnloadedPending", System.StringComparison.InvariantCultureIgnoreCase))
                return;

            // UpdateDataItem runs only when IsDifferentPropertyValue reports that the changed
            // property differs between the stored and new data.
            if (this.PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string data = sb.ToString();

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                if (helper.IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, data))
                    this.UpdateDataItem(data); 
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Width, height, X and Y are written as fractions of the canvas's actual size, with 1
            // as the divisor when there is no canvas or its size is zero.
            double parentWidth = this.Canvas == null ? 1 : ((FrameworkElement)this.Canvas).ActualWidth;
            double parentHeight = this.Canvas == null ? 1 : ((FrameworkElement)this.Canvas).ActualHeight;
            if (parentWidth == 0) parentWidth = 1;
            if (parentHeight == 0) parentHeight = 1;

            string backgroundImagePath = null;
            if (this.Canvas is ISProjectCanvas)
                backgroundImagePath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;

            // ShapeName is placeholder {12} despite its position. ActionType is written as its
            // integer value. CenterX, CenterY and Angle are written unscaled. Screen is written as
            // its ID, or empty when null. Nothing here catches exceptions, so they reach the
            // caller.
            sb.AppendLine(string.Format("<Arrow Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\"  ShapeName=\"{12}\" Fill=\"{4}\"  "
                         + "Stroke=\"{5}\" ActionType=\"{6}\" ActionParameters=\"{7}\" CenterX=\"{8}\" CenterY=\"{9}\" Angle=\"{10}\" "
                         + "Screen=\"{11}\" />",

                                            (this.Width / parentWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            (this.Height / parentHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            (this.X / parentWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            (this.Y / parentHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            this.Fill.Serialize(backgroundImagePath),
                                            this.Stroke.Serialize(backgroundImagePath),
                                            ((int)this.ActionType).ToString(),
                                            this.ActionParameters.ChangeSpecialCharacters(true),
                                            this.CenterX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            this.CenterY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            this.Angle.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                            this.Screen == null ? "" : this.Screen.ID.ToString(),
                                            this.ShapeName.ChangeSpecialCharacters(true)));
        }

        public void SetVariables(Variables variables)
        {
            // Only delegates to the shared setter; the arrow subscribes to no tag events, so
            // nothing needs removing later.
            ISCanvasShapeSetter.SetVariables(this, variables);
        }

        public void SetAlarms(AlarmVariables alarms)
        {
            
        }
        
    }
}
