/*
 * Returns the first of exactly two bound values unless it is null or
 * DependencyProperty.UnsetValue, in which case the second is returned. Any other number of values
 * yields null, and only one-way use is supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace IS.Editor
{
	public class ScreensItemSourceConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length == 2)
			{
				object values0 = values[0];
				object values1 = values[1];
				if (values0 != null && values0 != DependencyProperty.UnsetValue)
				{
					return values0;
				}
				else
				{
					return values1;
				}
			}
			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
