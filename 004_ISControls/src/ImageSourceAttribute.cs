/*
 * Class attribute carrying one image source string, given at construction and settable later.
 */
using System;

namespace IS.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ImageSourceAttribute : Attribute
    {
        public string ImageSource { get; set; }

        public ImageSourceAttribute(string imageSource)
        {
            ImageSource = imageSource;
        }
    }
}
