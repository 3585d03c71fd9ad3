/*
 * Holds settable flags that describe simulator state: whether it is running and whether each
 * start, save, load, freeze and resume operation has completed.
 */
using System.Collections.Concurrent;

namespace IS.Communication
{
    public class SimulatorStatus
    {
        public SimulatorStatus()        
        {
            // Only the running flag starts false; every completed flag starts true, so a new
            // instance reports no operation in progress.
            isSimulatorRunning = false;
            isStartSimulationCompleted = true;
            isSaveSnapshotCompleted = true;
            isSaveICCompleted = true;
            isLoadSnapshotCompleted = true;
            isLoadICCompleted = true;
            isFreezeCompleted = true;
            isResumeCompleted = true;
        }

        public bool isSimulatorRunning { get; set; }

        public bool isStartSimulationCompleted { get; set; }

        public bool isSaveSnapshotCompleted { get; set; }

        public bool isSaveICCompleted { get; set; }

        public bool isLoadSnapshotCompleted { get; set; }

        public bool isLoadICCompleted { get; set; }

        public bool isFreezeCompleted { get; set; }

        public bool isResumeCompleted { get; set; }
    }
}
