using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IS.Helper
{
    /// <summary>
    /// Small conversions shared by all parts; each can be called as a static or as an extension
    /// method.
    /// </summary>
    public static class Injection
    {
        private static readonly char[] _UnsafePathCharacters = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// Writes the exception to the trace output; never throws.
        /// </summary>
        public static void WriteLine(this Exception e)
        {
            try
            {
                Trace.WriteLine(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With encode, escapes the characters that are special in an XML attribute; without it,
        /// turns the escapes back. Null stays null.
        /// </summary>
        public static string ChangeSpecialCharacters(this string s, bool encode)
        {
            if (s == null)
            {
                return null;
            }
            if (encode)
            {
                return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
            }
            return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>
        /// A solid brush is written as its colour, an image brush as the escaped name of its
        /// image file (the file is expected in the images folder).
        /// </summary>
        public static string Serialize(this Brush brush, string imagesFolder = null)
        {
            var solid = brush as SolidColorBrush;
            if (solid != null)
            {
                return solid.Color.ToString(CultureInfo.InvariantCulture);
            }
            var image = brush as ImageBrush;
            var bitmap = image == null ? null : image.ImageSource as BitmapImage;
            if (bitmap != null && bitmap.UriSource != null)
            {
                var file = bitmap.UriSource.IsAbsoluteUri ? bitmap.UriSource.LocalPath : bitmap.UriSource.OriginalString;
                return "images/" + Uri.EscapeDataString(Path.GetFileName(file));
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads a brush written by Serialize; returns the current brush when the text names
        /// neither a colour nor an image found in the images folder.
        /// </summary>
        public static Brush Deserialize(this Brush current, string text, string imagesFolder = null)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return current;
            }
            try
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
                brush.Freeze();
                return brush;
            }
            catch (FormatException)
            {
            }
            if (imagesFolder == null)
            {
                return current;
            }
            var file = Path.Combine(imagesFolder, Uri.UnescapeDataString(text.Substring(text.LastIndexOfAny(new[] { '/', '\\' }) + 1)));
            if (!File.Exists(file))
            {
                return current;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(file);
            bitmap.EndInit();
            bitmap.Freeze();
            var imageBrush = new ImageBrush(bitmap);
            imageBrush.Freeze();
            return imageBrush;
        }

        /// <summary>
        /// Lenient conversion: numbers are read in the invariant culture, then the current one;
        /// a value that cannot be read gives double.NaN for double and the default otherwise.
        /// </summary>
        public static T ConvertTo<T>(this object value, string name = null)
        {
            object result = ConvertTo(value, typeof(T));
            if (result == null)
            {
                if (typeof(T) == typeof(double))
                {
                    return (T)(object)double.NaN;
                }
                if (value != null)
                {
                    Trace.WriteLine(string.Format("Value '{0}' of '{1}' is not a {2}", value, name, typeof(T).Name));
                }
                return default(T);
            }
            return (T)result;
        }

        /// <summary>
        /// True when both values are equal once converted to the expected type.
        /// </summary>
        public static bool IsEquivalentTo(object a, object b, Type expectedType)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (expectedType == null)
            {
                return a.Equals(b);
            }
            return Equals(ConvertTo(a, expectedType), ConvertTo(b, expectedType));
        }

        /// <summary>
        /// Replaces the characters that a file name may not hold by '_'.
        /// </summary>
        public static string MakePathSafe(this string s)
        {
            if (s == null)
            {
                return null;
            }
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                sb.Append(c < ' ' || _UnsafePathCharacters.Contains(c) ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// "HighLimitValue" becomes "High Limit Value".
        /// </summary>
        public static string MakeItReadable(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < propertyName.Length; i++)
            {
                var c = propertyName[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(propertyName[i - 1]) && propertyName[i - 1] != '_')
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            var text = value as string;
            if (text != null)
            {
                text = text.Trim();
                if (type == typeof(bool))
                {
                    bool b;
                    if (bool.TryParse(text, out b))
                    {
                        return b;
                    }
                    double number;
                    if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                    {
                        return number != 0;
                    }
                    return null;
                }
                double d;
                if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d) || double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d))
                {
                    value = d;
                }
                else
                {
                    return null;
                }
            }
            try
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
