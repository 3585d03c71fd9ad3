/*
 * WPF value converter that turns a bound boolean into one of two images, fetched by file name from
 * the shared image resources. It works one way only, so converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Editor
{
    public class BoolToImageConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws when the bound value is null or is not a bool, so the source must
            // supply a real bool.
            if ((bool)value)
                return ImageResources.GetImageSource("AOT_Validate.png");
            return ImageResources.GetImageSource("AOT_Warning.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
