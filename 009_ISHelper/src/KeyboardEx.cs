using System.Windows.Input;

namespace IS.Helper
{
    /// <summary>
    /// The state of the modifier keys, either side of the keyboard.
    /// </summary>
    public static class KeyboardEx
    {
        public static bool IsShiftKeyDown
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        public static bool IsCtrlKeyDown
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }
    }
}
