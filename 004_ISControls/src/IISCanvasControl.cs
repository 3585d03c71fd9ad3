using System.Collections.Generic;

namespace IS.Controls
{
    /// <summary>
    /// A control of the canvas whose properties are shown in the property grid.
    /// </summary>
    public interface IISCanvasControl
    {
        List<string> Properties { get; }

        ISCanvas __Canvas { get; }
    }
}
