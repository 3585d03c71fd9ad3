/*
 * Defines palette entries and a thread-safe collection to hold them. Each ISPaletteItem stores a
 * tooltip, a class name, a Type, an image source and two flags, Highlight and IsBeSelected. Every
 * setter ignores a value equal to the current one and otherwise stores it and calls OnChange with
 * the property name, so bound views are notified only of real changes.
 */
using IS.Helper;
using System;

namespace IS.Controls
{
    public class ISPaletteItems : ThreadSafeCollection<ISPaletteItem>
    { public ISPaletteItems() { } }

    public class ISPaletteItem : Base
    {
        private string _ToolTip;
        private string _ClassName;
        private Type _Type;
        private string _ImageSource;
        private bool _Highlight;
        private bool _IsBeSelected;

        public ISPaletteItem() { }

        public string ToolTip
        {
            get { return _ToolTip; }
            set
            {
                // Strings compare by content here, so assigning an equal string from another
                // instance raises no notification.
                if (_ToolTip == value) return;
                _ToolTip = value;
                OnChange("ToolTip");
            }
        }
        public string ClassName
        {
            get { return _ClassName; }
            set
            {
                if (_ClassName == value) return;
                _ClassName = value;
                OnChange("ClassName");
            }
        }
        public Type Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value) return;
                _Type = value;
                OnChange("Type");
            }
        }
        public string ImageSource
        {
            get { return _ImageSource; }
            set
            {
                if (_ImageSource == value) return;
                _ImageSource = value;
                OnChange("ImageSource");
            }
        }

        public bool Highlight
        {
            get { return _Highlight; }
            set
            {
                if (_Highlight == value) return;
                _Highlight = value;
                OnChange("Highlight");
            }
        }

        public bool IsBeSelected
        {
            get { return _IsBeSelected; }
            set
            {
                if (_IsBeSelected == value) return;
                _IsBeSelected = value;
                OnChange("IsBeSelected");
            }
        }
    }
}
