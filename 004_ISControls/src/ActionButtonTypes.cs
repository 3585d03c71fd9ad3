namespace IS.Controls
{
    /// <summary>
    /// What an action button does when clicked. Saved as its integer value: add new members last.
    /// </summary>
    public enum ActionButtonTypes
    {
        Command,
        Graphic,
        UpdateValue,
        OpenWindow,
        OpenTrendWindow,
        IntegratorStateChange,
        TwoStepValveOperation
    }
}
