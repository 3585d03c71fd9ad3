using IS.Communication;

namespace IS.Runtime
{
    /// <summary>
    /// A runtime shape that takes the live variables and alarms of the project's communication.
    /// </summary>
    public interface IISCanvasShapeSetter
    {
        void SetVariables(Variables variables);

        void SetAlarms(AlarmVariables alarms);
    }
}
