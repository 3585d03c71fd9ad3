// Stand-in for the suite's localization library: images looked up by name among this assembly's
// WPF resources (Resources/<name>).
using System;
using System.Windows.Media.Imaging;

namespace AspenTech.AspenOperatorTraining.Localization
{
    public static class ImageResources
    {
        public static object GetImageSource(string name)
        {
            return new BitmapImage(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/" + name));
        }
    }
}
