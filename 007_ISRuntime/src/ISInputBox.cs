using IS.Controls;

namespace IS.Runtime
{
    /// <summary>
    /// Asks for a new value of a variable in a modal input dialog; result is false when cancelled.
    /// </summary>
    public class ISInputBox
    {
        public bool result;
        public string value;

        public ISInputBox(string name, string title, string text)
        {
            var dialog = new AOTInputDialog { Title = title, Description = name, InputText = text };
            result = dialog.ShowDialog() == true;
            value = result ? dialog.InputText : text;
        }
    }
}
