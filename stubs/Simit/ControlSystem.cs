// Stand-in for the Simit control-system API (Siemens.Simit.CS.CSAPI): the WCF duplex contract a
// control system uses to drive a Simit simulation, with its data types.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Siemens.Simit.CS.CSAPI
{
    public enum ControlSystemResult
    {
        OK,
        Error
    }

    public enum SimState
    {
        NoSimulation,
        Open,
        Init,
        Running,
        Error
    }

    public enum SyncMode
    {
        Sync,
        StepByStep
    }

    public enum ControlSystemService
    {
        Exit,
        Proceed,
        Run
    }

    [DataContract]
    public class SimInfo
    {
        [DataMember]
        public SimState state;

        [DataMember]
        public string project;

        public override string ToString()
        {
            return string.Format("{0} {1}", state, project);
        }
    }

    [DataContract]
    public class ControlSystemServiceParams
    {
        [DataMember]
        public ControlSystemService Service { get; set; }

        [DataMember]
        public SyncMode SyncMode { get; set; }
    }

    [ServiceContract(CallbackContract = typeof(IControlSystemCallback))]
    public interface IControlSystem
    {
        [OperationContract]
        int SimConnect(ref ControlSystemResult result, ref string errorMessage, ref string projectPath, ref SimInfo info, string options, string clientName);

        [OperationContract]
        void SimDisconnect(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        SimInfo SimGetInfo(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimOpenProject(int id, ref ControlSystemResult result, ref string errorMessage, string projectFile);

        [OperationContract]
        void SimCloseProject(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimOpen(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimClose(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimInit(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimReset(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimStop(int id, ref ControlSystemResult result, ref string errorMessage);

        [OperationContract]
        void SimRun(int id, ref ControlSystemResult result, ref string errorMessage, SyncMode mode, double speed, int steps);

        [OperationContract]
        void SimSetSpeed(int id, ref ControlSystemResult result, ref string errorMessage, double speed);

        [OperationContract]
        void SimProceed(int id, ref ControlSystemResult result, ref string errorMessage, int steps);

        [OperationContract]
        void SimCreateSnapshot(int id, ref ControlSystemResult result, ref string errorMessage, string snapshot);

        [OperationContract]
        void SimLoadSnapshot(int id, ref ControlSystemResult result, ref string errorMessage, string snapshot);

        [OperationContract(IsOneWay = true)]
        void SimCommandAnswerCanExecute(int id, ControlSystemResult result, string errorMessage, ControlSystemServiceParams parameters);

        [OperationContract(IsOneWay = true)]
        void SimCommandAnswerDoExecute(int id, ControlSystemResult result, string errorMessage, ControlSystemService service);
    }

    public interface IControlSystemCallback
    {
        [OperationContract(IsOneWay = true)]
        void SimBroadcastMessage(long time, ControlSystemResult result, string category, string source, string message, bool come);

        [OperationContract(IsOneWay = true)]
        void SimCommandCanExecute(ControlSystemServiceParams parameters);

        [OperationContract(IsOneWay = true)]
        void SimCommandDoExecute(ControlSystemServiceParams parameters);

        [OperationContract(IsOneWay = true)]
        void SimCommandNotifyExecuted(ControlSystemServiceParams parameters, ControlSystemResult result, string errorMessage, SimInfo info);
    }
}
