/*
 * Row model for the property grid: a header, the edited Value that the grid binds two-way to the
 * control's property, and optional display data (ValueString, Template, DisplayMemberPath) for the
 * row's template. Each setter calls OnChange only when the new value differs from the stored one.
 */
using IS.Helper;
using System.Windows;
using System.Windows.Controls;

namespace IS.Controls
{
    public class ISPropertyGridItemBase : Base
    {
        public ISPropertyGridItemBase() { }

        private string _Header;
        public string Header
        {
            get { return _Header; }
            set
            {
                if (_Header == value) return;
                _Header = value;
                OnChange("Header");
            }
        }

        private object _Value;
        public object Value
        {
            get { return _Value; }
            set
            {
                // This compares object references, so a boxed number such as 1.0 assigned again is
                // a new box and still raises a change, as does an equal string held in a different
                // instance.
                if (_Value == value) return;
                _Value = value;
                OnChange("Value");
            }
        }

        private string _ValueString;
        public string ValueString
        {
            get { return _ValueString; }
            set
            {
                if (_ValueString == value) return;
                _ValueString = value;
                OnChange("ValueString");
            }
        }

        private DataTemplate _Template;
        public DataTemplate Template
        {
            get { return _Template; }
            set
            {
                if (_Template == value) return;
                _Template = value;
                OnChange("Template");
            }
        }

        private string _DisplayMemberPath;
        public string DisplayMemberPath
        {
            get { return _DisplayMemberPath; }
            set
            {
                if (_DisplayMemberPath == value) return;
                _DisplayMemberPath = value;
                OnChange("DisplayMemberPath");
            }
        }
    }

    /// <summary>
    /// Adds no members; only its type marks a bool row, which is what GetPropertyItem returns for
    /// bool and nullable bool properties.
    /// </summary>
    public class ISPropertyGridItemCheckBox : ISPropertyGridItemBase
    { public ISPropertyGridItemCheckBox() { } }
}
