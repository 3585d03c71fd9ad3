/*
 * Brush row driven by its ButtonClicked flag. The item listens to its own PropertyChanged, and any
 * change of ButtonClicked, true or false, opens a WBrushPicker seeded with ImagesPath and the
 * current Value. On confirmation the picked brush goes into Value, which the grid's binding passes
 * on to the control. Exceptions are logged through Injection.WriteLine.
 */
using IS.Helper;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace IS.Controls
{
    public class ISPropertyGridItemBrush : ISPropertyGridItemBase
    {
        public ISPropertyGridItemBrush() { PropertyChanged += ISPropertyGridItemCheckBox_PropertyChanged; }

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

        public string ImagesPath { get; set; }

        private void ISPropertyGridItemCheckBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ButtonClicked")
                {
                    WBrushPicker wbp = new WBrushPicker(ImagesPath);
                    wbp.SetBrush(Value as Brush);
                    // ShowDialog blocks until the picker closes, so IsCancelled and SelectedBrush
                    // are read only after the user has finished.
                    wbp.ShowDialog();
                    if (!wbp.IsCancelled)
                        Value = wbp.SelectedBrush;

                    wbp.Close();
                }
            }
            catch (System.Exception ex)
            { Injection.WriteLine(ex); }
        }
    }
}
