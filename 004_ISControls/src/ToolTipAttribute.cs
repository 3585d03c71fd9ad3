/*
 * Class attribute carrying one tooltip string, given at construction and settable later.
 */
using System;

namespace IS.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ToolTipAttribute : Attribute
    {
        public string ToolTip { get; set; }

        public ToolTipAttribute(string toolTip)
        {
            ToolTip = toolTip;
        }
    }
}
