namespace IS.Controls
{
    /// <summary>
    /// What an arrow does when clicked. Saved as its integer value: add new members last.
    /// </summary>
    public enum ActionArrowTypes
    {
        None
    }
}
