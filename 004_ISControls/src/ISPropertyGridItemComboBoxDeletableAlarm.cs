/*
 * Marker subclass giving alarm properties their own deletable combo-box type.
 */
namespace IS.Controls
{
    public class ISPropertyGridItemComboBoxDeletableAlarm : ISPropertyGridItemComboBoxDeletable
    {
    }
}
