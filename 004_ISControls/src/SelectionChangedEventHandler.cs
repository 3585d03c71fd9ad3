namespace IS.Controls
{
    /// <summary>
    /// Declared in IS.Controls, so it is a distinct type from the WPF delegate of the same name.
    /// </summary>
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
