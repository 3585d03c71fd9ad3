using System;
using System.ComponentModel;

namespace IS.Communication
{
    /// <summary>
    /// What a single driver (CommunicationBase) and the synchronising manager both offer.
    /// </summary>
    public interface ICommunication : IDisposable, INotifyPropertyChanged
    {
        string Name { get; set; }

        Variables Variables { get; set; }

        Variable SimulationTimeVariable { get; set; }

        Guid ViewModelID { get; set; }

        bool HasIssues { get; set; }

        bool Historify { get; set; }

        bool MakeSnapshots { get; set; }

        void ChangeThreadsState();

        void ChangeIntegratorState();

        void StartIntegrator();

        void StopIntegrator();

        void SetSpeed(double speed);

        void MakeVisible();

        bool SaveSnapshot(string path, string name, string snapshotID);

        void LoadSnapshot(string path);
    }
}
