using IS.Core;

namespace IS.Communication
{
    /// <summary>
    /// A project opened in the communication tab.
    /// </summary>
    public class ProjectCommunication : Project
    {
    }
}
