// Stand-in for the suite's localization library: images looked up by name among this assembly's
// WPF resources (Resources/<name>); null when there is no such image.
using System.IO;
using System.Resources;
using System.Windows.Media.Imaging;

namespace AspenTech.AspenOperatorTraining.Localization
{
    public static class ImageResources
    {
        public static object GetImageSource(string name)
        {
            var assembly = typeof(ImageResources).Assembly;
            using (Stream resources = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                if (resources == null)
                    return null;
                using (var set = new ResourceSet(resources))
                {
                    var image = set.GetObject("resources/" + name.ToLowerInvariant(), true) as Stream;
                    if (image == null)
                        return null;
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = image;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
            }
        }
    }
}
