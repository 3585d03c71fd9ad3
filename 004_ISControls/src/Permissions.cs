/*
 * Defines five attached properties, WhatID, DisplayName, Description, ReadOnly and Hidden, that
 * let XAML tag any element with permission data. Each has static Set and Get accessors in the
 * usual attached-property pattern. All five default to null, so an untagged element reads null
 * rather than Guid.Empty or false. The change callbacks are empty, so setting a value only stores
 * it; any effect depends on code that reads it through the Get methods.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;

namespace IS.Controls
{
    public class Permissions : DependencyObject
    {
        #region WhatID Attached Property
        /// <summary>
        /// A nullable Guid, so an element with no ID reads null instead of Guid.Empty.
        /// </summary>
        public static readonly DependencyProperty WhatIDProperty =
            DependencyProperty.RegisterAttached("WhatID", typeof(Guid?), typeof(Permissions), new PropertyMetadata(OnWhatIDChanged));

        public static void SetWhatID(DependencyObject obj, Guid? id)
        {
            obj.SetValue(WhatIDProperty, id);
        }

        public static Guid? GetWhatID(DependencyObject obj)
        {
            return (Guid?)obj.GetValue(WhatIDProperty);
        }

        private static void OnWhatIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion WhatID Attached Property

        #region DisplayName Attached Property
        /// <summary>
        /// A free-text label stored on the element; it stays null until set.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.RegisterAttached("DisplayName", typeof(string), typeof(Permissions), new PropertyMetadata(OnDisplayNameChanged));

        public static void SetDisplayName(DependencyObject obj, string name)
        {
            obj.SetValue(DisplayNameProperty, name);
        }

        public static string GetDisplayName(DependencyObject obj)
        {
            return (string)obj.GetValue(DisplayNameProperty);
        }

        private static void OnDisplayNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion DisplayName Attached Property

        #region Description Attached Property
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(Permissions), new PropertyMetadata(OnDescriptionChanged));

        public static void SetDescription(DependencyObject obj, string name)
        {
            obj.SetValue(DescriptionProperty, name);
        }

        public static string GetDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DescriptionProperty);
        }

        private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion Description Attached Property

        #region ReadOnly Attached Property
        /// <summary>
        /// bool? keeps three states: null when not set, plus explicit true or false.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.RegisterAttached("ReadOnly", typeof(bool?), typeof(Permissions), new PropertyMetadata(OnReadOnlyChanged));

        public static void SetReadOnly(DependencyObject obj, bool? readOnly)
        {
            obj.SetValue(ReadOnlyProperty, readOnly);
        }

        public static bool? GetReadOnly(DependencyObject obj)
        {
            return (bool?)obj.GetValue(ReadOnlyProperty);
        }

        private static void OnReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion ReadOnly Attached Property

        #region Hidden Attached Property
        /// <summary>
        /// Uses the same three-state pattern as ReadOnly: null means the element was never tagged.
        /// </summary>
        public static readonly DependencyProperty HiddenProperty =
            DependencyProperty.RegisterAttached("Hidden", typeof(bool?), typeof(Permissions), new PropertyMetadata(OnHiddenChanged));

        public static void SetHidden(DependencyObject obj, bool? hidden)
        {
            obj.SetValue(HiddenProperty, hidden);
        }

        public static bool? GetHidden(DependencyObject obj)
        {
            return (bool?)obj.GetValue(HiddenProperty);
        }

        private static void OnHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion Hidden Attached Property
    }

}
