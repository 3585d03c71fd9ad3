using System;

namespace IS.Communication
{
    /// <summary>
    /// What a single driver (CommunicationBase) and the synchronising manager both offer.
    /// </summary>
    public interface ICommunication : IDisposable
    {
        string Name { get; set; }

        Variables Variables { get; set; }

        Guid ViewModelID { get; set; }

        void ChangeThreadsState();

        void ChangeIntegratorState();
    }
}
