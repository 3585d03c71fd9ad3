namespace IS.Editor
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using AspenTech.AspenOperatorTraining.Localization;

    /// <summary>
    /// The customed event in isceditorcanvas.
    /// </summary>
    public class CanvasDoubleClickedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CanvasDoubleClickedEventArgs class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="source">The source canvas.</param>
        public CanvasDoubleClickedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// IValueConverter class which enables the template menus when no shape
    /// or a tab item canvas is selected.
    /// </summary>
    public class NullToEnabledConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The enable value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null selection means nothing is selected, so the template menus are enabled.
            if (value == null)
            {
                return true;
            }
            else
            {
                // Selecting the tab canvas itself counts as no shape being selected; any other
                // object disables the menus.
                if (value is ISEditorTabItemCanvas)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// ConvertBack has not been implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The type target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>ConvertBack has not been implemented.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is used only in one-way bindings, so converting back is never needed.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// IValueConverter class which collapses the right panel when the value is null
    /// and shows it otherwise.
    /// </summary>
    public class CurvesRightPanelVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The visibility value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// ConvertBack has not been implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The type target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>ConvertBack has not been implemented.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
