/*
 * Saves timestamped simulator snapshots in the background while MakeACMSnapshots is on. The
 * constructor calls Init, which copies the manual and automatic snapshot folders from the
 * communication object, turns recording off, sets a 5‑minute interval, picks an application label
 * from the connection type, and then creates a job pool with one recurring background job. Each
 * run of that job returns at once when the stop flag is set or recording is off. Otherwise it
 * saves into the automatic folder unless an earlier save is still running, and then sets the next
 * interval from ACMSnapshotRecordEvery.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Helper;
using System;
using System.Threading;

namespace IS.Communication
{
    public class APDynamicsSnapshotManager : ThreadSafeCollection<APDynamicsSnapshot>, IDisposable
    {
        /// <summary>
        /// Label used only in the job pool and job names; it stays empty for connection types other
        /// than ACM and Aspen Dynamics.
        /// </summary>
        string appName = string.Empty;

        public APDynamicsSnapshotManager(CommunicationAPDynamics communication)
        {
            Init(communication);
        }

        CommunicationAPDynamics Communication;
        private string ACMManualSnapshotPath;
        private string ACMAutomaticSnapshotPath;

        Helper.JobPool worker;

        #region Background Recorders

        int _snapshotCount;
        /// <summary>
        /// Volatile because the recorder reads it from the job pool's thread without a lock.
        /// </summary>
        volatile bool _stopThreads;

        /// <summary>
        /// Recording interval in minutes; the recorder converts it to milliseconds, so 5 becomes 5
        /// * 60 * 1000 = 300000.
        /// </summary>
        int _ACMSnapshotRecordEvery;
        public int ACMSnapshotRecordEvery
        {
            get { return _ACMSnapshotRecordEvery; }
            set { if (_ACMSnapshotRecordEvery == value) return; _ACMSnapshotRecordEvery = value; OnChange(); }
        }

        bool _MakeACMSnapshots;
        public bool MakeACMSnapshots
        {
            get { return _MakeACMSnapshots; }
            set { if (_MakeACMSnapshots == value) return; _MakeACMSnapshots = value; OnChange(); }
        }

        #endregion

        #region Methods

        private void Init(CommunicationAPDynamics communication)
        {
            Communication = communication;
            ACMManualSnapshotPath = communication.SnapshotPath_Manual;
            ACMAutomaticSnapshotPath = communication.SnapshotPath_Automatic;
            // Both values must be set before InitWorker, because the first job interval is
            // computed there from ACMSnapshotRecordEvery.
            MakeACMSnapshots = false;
            ACMSnapshotRecordEvery = 5;
            switch (communication._Project.Globals.ConnectionType)
            {
                case Core.ConnectionTypes.ACM:
                    appName = "ACM";
                    break;
                case Core.ConnectionTypes.AspenDynamics:
                    appName = "Aspen Dynamics";
                    break;
                default:
                    break;
            }

            InitWorker(communication.Name);
        }

        private void InitWorker(string name)
        {
            worker = new Helper.JobPool(string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_THREADS_SNAPSHOTS, name, appName), 1);
            // The interval is read only once here; a later change to ACMSnapshotRecordEvery takes
            // effect through e.NextInterval at the end of the next run that gets past the early
            // returns.
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_THREADS_SNAPSHOTS_RECORDER, name, appName), ACMSnapshotRecordEvery * 60 * 1000, (e) =>
            {
                SnapshotRecorder(e);
            });
        }

        private void StopThreads()
        {
            _stopThreads = true;
        }

        private void StartThreads()
        {
            _stopThreads = false;
        }

        private void SnapshotRecorder(Helper.JobPool.JobArguments e)
        {
            // Returns in case the thread is signaled to stop or the recorder is not active
            if (_stopThreads || MakeACMSnapshots == false) return;

            // No overlaping
            if (_snapshotCount != 0)
            {
                // A nonzero counter means the previous save has not returned yet. This run logs a
                // warning and returns without touching e.NextInterval.
                Helper.Logs.CurrentLog.AddNew(AOTResource.MESSAGE_COMMUNICATION_ACM_THREADS_SNAPSHOT_RECORDER_ABORT, Helper.LogType.Warning);
                return;
            }
            try
            {
                // The increment is inside the try, so the decrement in finally always pairs with
                // it.
                Interlocked.Increment(ref _snapshotCount);
                // Records the current state
                RecordSnapshot(ACMAutomaticSnapshotPath);

            }
            finally
            {
                // Indicates the save is finished.
                Interlocked.Decrement(ref _snapshotCount);
                // Reset in finally so the next run is scheduled even when the save throws.
                e.NextInterval = ACMSnapshotRecordEvery * 60 * 1000;
            }
        }

        #endregion

        #region INPUT/OUTPUT

        private void RecordSnapshot(string folder_path)
        {
            // The snapshot name is local time to the second, so a save at 14:05:09 ends in 140509,
            // and two saves in the same second get the same name.
            Communication.SaveSnapshot(folder_path, DateTime.Now.ToString("yyyyMMddHHmmss"), 0);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stops the recorder job and clears the communication reference first, then disposes each
        /// snapshot before emptying the list.
        /// </summary>
        public override void Dispose()
        {
            worker.Dispose();
            Communication = null;
            foreach (var item in this)
            {
                item.Dispose();
            }
            Clear();
        }

        #endregion
    }
}
