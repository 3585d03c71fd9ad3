/*
 * Pairs a display string with any value, so a list shows the text while code reads back the value;
 * each setter raises OnChange only on a real change.
 */
using IS.Helper;

namespace IS.Core
{
    public class EnumDisplayHelper : Base
    {

        #region Private Fields
        private string _Display;

        private object _Value;
        #endregion

        #region Constructor
        public EnumDisplayHelper(string display, object value)
        {
            Display = display;
            Value = value;
        }
        #endregion

        #region Public Properties

        public string Display { get { return _Display; } set { if (_Display == value) return; _Display = value; OnChange("Display"); } }

        /// <summary>
        /// Value is compared by reference with ==, so setting a newly boxed enum equal to the
        /// current one still counts as a change.
        /// </summary>
        public object Value { get { return _Value; } set { if (_Value == value) return; _Value = value; OnChange("Value"); } }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return Display;
        }
        #endregion
    }

}
