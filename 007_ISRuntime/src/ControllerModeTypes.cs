namespace IS.Runtime
{
    /// <summary>
    /// Controller modes, written to and read from the Mode/Mode2 tags as their int value.
    /// </summary>
    public enum ControllerModeTypes
    {
        Auto,
        Manual,
        Off,
        Cascade
    }
}
