/*
 * Combo row whose Items supplies the choices, for example enum values or system fonts set by the
 * property grid.
 */
using IS.Helper;
using System.Collections.Generic;

namespace IS.Controls
{
    public class ISPropertyGridItemComboBox : ISPropertyGridItemBase
    {
        public ISPropertyGridItemComboBox() { }

        private System.Collections.IEnumerable _Items;
        public System.Collections.IEnumerable Items
        {
            get { return _Items; }
            set
            {
                if (_Items == value) return;
                _Items = value;
                OnChange("Items");
            }
        }
    }

    /// <summary>
    /// Combo row whose ButtonClicked flag clears the choice. Any change of ButtonClicked, toggled
    /// either way, sets Value to null, which a bound property then receives.
    /// </summary>
    public class ISPropertyGridItemComboBoxDeletable : ISPropertyGridItemComboBox
    {
        public ISPropertyGridItemComboBoxDeletable()
        { PropertyChanged += ISPropertyGridItemComboBoxDeletable_PropertyChanged; }

        private bool _ButtonClicked;
        public bool ButtonClicked
        {
            get { return _ButtonClicked; }
            set
            {
                if (_ButtonClicked == value) return;
                _ButtonClicked = value;
                OnChange("ButtonClicked");
            }
        }

        private void ISPropertyGridItemComboBoxDeletable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ButtonClicked")
                Value = null;
        }
    }
}
