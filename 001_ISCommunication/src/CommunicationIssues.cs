/*
 * Describes a problem found with one variable, holding that variable and a message. The two
 * subclasses add nothing but their kind, which marks the issue as an error or a warning.
 */
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// A problem found with one variable while loading or running a communication.
    /// </summary>
    public abstract class CommunicationIssueBase : Base
    {
        protected CommunicationIssueBase(Variable variable, string message)
        {
            Variable = variable;
            Message = message;
        }

        public Variable Variable { get; private set; }

        public string Message { get; private set; }
    }

    public class CommunicationIssue_Error : CommunicationIssueBase
    {
        public CommunicationIssue_Error(Variable variable, string message) : base(variable, message)
        {
        }
    }

    public class CommunicationIssue_Warning : CommunicationIssueBase
    {
        public CommunicationIssue_Warning(Variable variable, string message) : base(variable, message)
        {
        }
    }

    /// <summary>
    /// Issues collected by a communication, for example when CheckVariables cannot find a variable.
    /// </summary>
    public class CommunicationIssues : ThreadSafeCollection<CommunicationIssueBase>
    {
    }
}
