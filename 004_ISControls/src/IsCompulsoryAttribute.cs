/*
 * Marker attribute for properties; it carries no data.
 */
using System;

namespace IS.Controls
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IsCompulsoryAttribute: Attribute
    {
        public IsCompulsoryAttribute()
        {
        }
    }
}
