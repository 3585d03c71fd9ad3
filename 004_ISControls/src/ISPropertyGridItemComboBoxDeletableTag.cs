/*
 * Marker subclass giving tag properties their own deletable combo-box type.
 */
namespace IS.Controls
{
    public class ISPropertyGridItemComboBoxDeletableTag : ISPropertyGridItemComboBoxDeletable
    {
    }
}
