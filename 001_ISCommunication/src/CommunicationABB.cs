/*
 * Connects the project to an ABB simulator through a hosted link object, while keeping the OPC
 * base class in CSV mode for the shared variable handling. InitialisationStarted reads the host
 * name and port from the project globals. EstablishCommunication then creates the link and
 * connects with those values, and runs the base OPC setup only when the project has tags. Start,
 * stop, speed and stepping calls update the base state first and then forward to the link, and
 * each of them checks that the link exists. Snapshots pair a small .abb marker file, holding its
 * own path, the id and an IC flag, with a save or load on the link under that id. Dispose stops
 * and releases the link before the base cleanup.
 */
using IS.Core;
using IS.Helper;
using System;
using System.IO;
using System.Linq;

namespace IS.Communication
{
    /// <summary>
    /// Station and variable values are retrived from .net dll as intermediary.
    /// </summary>
    public class CommunicationABB : CommunicationOpc
    {

        #region Properites
        /// <summary>
        /// Hosted Simulator link object
        /// </summary>
        private IABBLinkObject _simulatorLink;

        /// <summary>
        /// Save snapshot type - snapshot or IC
        /// </summary>
        public bool SaveIC { get; set; }

        /// <summary>
        /// ABB IP address
        /// </summary>
        private string _HostAddress;

        /// <summary>
        /// ABB IP Port
        /// </summary>
        private int _HostPort;

        /// <summary>
        /// Simulator running flag
        /// </summary>
        private bool isSimulatorRunning;
        #endregion

        #region Constructor / Running Link
        /// <summary>
        /// The speed factor starts at 1.0, so Resume runs at normal rate until SetSpeed is called.
        /// </summary>
        public CommunicationABB(IS.Core.Project project)
            : base(project, isCsv: true)
        {
            AbbSpeedFactor = 1.0f;
            isSimulatorRunning = false;
        }

        /// <summary>
        /// Build nice name for the instance to be used in the logs
        /// </summary>
        internal override void SetModuleName()
        {
            // For an OriginalZipPath of "C:\data\plant.zip" the module name becomes "[ABB-plant]".
            module_name = string.Format("[{0}-{1}]", "ABB", System.IO.Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        /// <summary>
        /// Executed before any variables are prepared
        ///  - Used to extract shared simulator link information
        /// </summary>
        /// <param name="project"></param>
        internal override void InitialisationStarted(Project project)
        {
            try
            {
                // An empty or missing host name leaves _HostAddress null, which the check below
                // reports.
                if (!String.IsNullOrEmpty(project.Globals.HostName))
                {
                    _HostAddress = project.Globals.HostName;
                }
                else
                {
                    _HostAddress = null;
                }

                if (!String.IsNullOrEmpty(project.Globals.HostPort))
                {
                    // TryParse leaves _HostPort at 0 when the text is not a number, so a port of
                    // "abc" is treated the same as no port.
                    int.TryParse(project.Globals.HostPort, out _HostPort);
                }
                else
                {
                    _HostPort = 0;
                }

            }
            catch (Exception e)
            {
                Injection.WriteLine(e);
            }

            // Initialisation is not aborted here; only an error is logged and the method returns
            // early.
            if (string.IsNullOrEmpty(_HostAddress) || this._HostPort == 0)
            {
                Logs.CurrentLog.AddNew("ABB host name is not available. Cannot continue", LogType.ERROR);
                return;
            }

            Logs.CurrentLog.AddNew($"Using ABB host at '{_HostAddress}'", LogType.INFORMATION);
        }

        /// <summary>
        /// Called to execute simulator-specific actions when communication channel is being established
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                // A new link object is created on every call and replaces any previous one.
                var abbLinkObject = new ABBLinkObject(); // hosted .NET
                _simulatorLink = abbLinkObject;

                var connectResult = _simulatorLink.Connect(this._HostAddress, this._HostPort);

                // The link reports outcomes as strings; only the exact text "Success" counts, and
                // any other string is logged as the error message.
                if (connectResult == "Success")
                {
                    Traza("ABB CSLib Server connected.", LogType.INFORMATION);
                    // The base setup's return value is ignored, so this method returns true once
                    // the ABB connect succeeds.
                    if (project.Tags.Any()) base.EstablishCommunication(project);
                }
                else
                {
                    Traza(connectResult, LogType.ERROR);
                    return false;
                }
            }
            catch (Exception e)
            {
                // Clearing the link makes later start, stop and snapshot calls hit their null
                // guards and log an error instead of using a half-built link.
                _simulatorLink = null;
                Traza(e.ToString(), LogType.ERROR);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any special instruction to be used when parsing a new variable goes here
        /// </summary>
        /// <param name="varible"></param>
        internal override void LoadVariables_InjectExtraVariables(Project project)
        {
        }

        #region Simulation Speed
        /// <summary>
        /// Store speed factor
        /// </summary>
        private float AbbSpeedFactor;

        /// <summary>
        /// Stopping and then starting the integrator makes Resume pick up the new factor; for a
        /// speed of 2.0 the sequence is Freeze(0), StartSimulation, then Resume(now, 2.0f, false).
        /// </summary>
        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
            this.AbbSpeedFactor = (float)speed;

            // For ABB, we need to perform a forced stop and a fresh start
            this.StopIntegrator();

            Traza("Prepare to call to resume ABB link with speed = " + AbbSpeedFactor, LogType.INFORMATION);
            this.StartIntegrator();
            Traza("Resuming ABB link with speed = " + AbbSpeedFactor + " finished.", LogType.INFORMATION);
        }
        #endregion

        public override void StartIntegrator()
        {
            // The base is called before the link check, so the base state changes even when no
            // link is connected.
            base.StartIntegrator();

            if (_simulatorLink == null)
            {
                var message = "ABB client is not connected. Cannot start integrator.";
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                return;
            }

            var startSimulationResult = _simulatorLink.StartSimulation();
            // When StartSimulation does not return "Success", neither Resume nor StepExecution is
            // called.
            if (startSimulationResult != "Success")
            {
                var message = "ABB 'Start Simulation' action is not completed yet.";
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                return;
            }

            var nextStart = DateTime.Now;

            // start the simulator
            if (!_Project.Globals.ExecuteStepByStep)
            {
                _simulatorLink.Resume(nextStart, AbbSpeedFactor, false);
            }
            else
            {
                _simulatorLink.StepExecution(1, AbbSpeedFactor);
            }
        }

        public override void StopIntegrator()
        {
            base.StopIntegrator();

            if (_simulatorLink == null)
            {
                var message = "ABB client is not connected. Cannot start integrator.";
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                return;
            }

            // stop the simulator
            _simulatorLink.Freeze(0);
        }

        /// <summary>
        /// Request ABB integrator to execute _stepsToExecute and pause itself once the execution is complete
        /// </summary>
        public override void ExecuteNextStep()
        {
            // All four conditions must hold before stepping: a step count is set, threads are not
            // stopping, the integrator is running and a link exists. The count is cast to int for
            // the link.
            if (!_stepsToExecute.HasValue)
            {
                Logs.CurrentLog.AddNew("StepsToExecute have not been defined", LogType.ERROR);
                return;
            }

            if (_stopThreads || !_integratorRunning)
            {
                return;
            }

            if (_simulatorLink == null)
            {
                var message = "ABB client is not connected. Cannot start integrator.";
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                return;
            }

            this._simulatorLink.StepExecution((int)_stepsToExecute.Value, AbbSpeedFactor);
        }
        #endregion

        #region Snapshot / IC

        /// <summary>
        /// Save's a snapshot under the folder path
        /// </summary>
        /// <param name="folder_path"></param>
        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            // The marker file is named name@@snapshotID@@path-safe instance name.abb. It holds
            // three lines: its own path, the id, and SaveIC written as True or False, which
            // LoadSnapshot parses back.
            base.SaveSnapshot(folder_path, name, snapshotID);

            // save the id of the snapshot with a file name
            var file_path = Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.abb", name, snapshotID, Injection.MakePathSafe(this.Name)));
            using (StreamWriter writer = new StreamWriter(file_path))
            {
                writer.WriteLine(file_path);
                writer.WriteLine(snapshotID);
                writer.WriteLine(SaveIC);
            }

            if (_simulatorLink == null)
            {
                var message = "ABB client is not connected. Cannot SaveSnapshot.";
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                return false;
            }

            try
            {
                // SaveIC chooses between an IC and a snapshot under the same id. The link's return
                // values are not checked here, so false comes only from a missing link or an
                // exception.
                if (SaveIC)
                {
                    // Save an IC
                    _simulatorLink.SaveIC(snapshotID, true);
                }
                else
                {
                    // Save a Snapshot
                    _simulatorLink.SaveSnapshot(snapshotID);
                }

                return true;
            }
            catch (Exception ex)
            {
                Traza("ABB client error:" + ex.Message, LogType.ERROR);
                return false;
            }
        }

        public override void LoadSnapshot(string path)
        {
            base.LoadSnapshot(path);

            try
            {
                // Finds the marker file with the abb extension for this instance under the given
                // path.
                path = LoadSnapshot_FindRightFile(path, "abb");

                // make sure it exists
                if (String.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    Traza("Cannot load snapshot for ABB. File does not exist.", LogType.ERROR);
                    return;
                }

                // get data from the file
                Traza("Start loading snapshot/IC from  " + path, LogType.INFORMATION);
                string file_path = "", id = "";
                bool saveIC = false;
                using (StreamReader reader = new StreamReader(path))
                {
                    file_path = reader.ReadLine();
                    id = reader.ReadLine();
                    // If the third line is missing or unreadable, saveIC stays false and the
                    // marker loads as a plain snapshot.
                    bool.TryParse(reader.ReadLine(), out saveIC);
                }

                // sanity check
                if (string.IsNullOrEmpty(file_path))
                {
                    Traza("Cannot load snapshot for ABB. File content is unparseable.", LogType.ERROR);
                    return;
                }

                // Whether an IC or a snapshot is loaded depends on the flag stored in the file,
                // not on the current SaveIC property.
                _LoadSnapshot(id, saveIC);
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew("ABB client error:" + ex.Message, LogType.ERROR);
            }
        }


        private void _LoadSnapshot(string id, bool saveIC)
        {
            try
            {
                if (saveIC)
                {
                    Traza("Prepare to call load IC from ABB link with id= " + id, LogType.INFORMATION);
                }
                else
                {
                    Traza("Prepare to call load snapshot from ABB link with id= " + id, LogType.INFORMATION);
                }

                // The flag stays true only for the duration of the call; the finally block clears
                // it on every exit, including the missing-link and failed-result returns.
                _isLoadingSnapshot = true;

                if (_simulatorLink == null)
                {
                    var message = "ABB client is not connected. Cannot start integrator.";
                    Logs.CurrentLog.AddNew(message, LogType.ERROR);
                    return;
                }

                string result;
                if (saveIC)
                {
                    result = _simulatorLink.LoadIC(id, true);
                }
                else
                {
                    result = _simulatorLink.LoadSnapshot(id);
                }

                if (result != "Success")
                {
                    Traza(string.Format("Couldn't load snapshot. Couldn't retrieve info from ABB. Returned result: '{0}'.", result), LogType.ERROR);
                    return;
                }

                Traza("Snapshot loaded successfully with ABB.", LogType.INFORMATION);
            }
            finally
            {
                _isLoadingSnapshot = false;
            }
        }
        #endregion

        /// <summary>
        /// dispose
        /// </summary>
        public override void Dispose()
        {
            // The simulation is stopped before the link is released, and only after that does the
            // base class dispose.
            this.isSimulatorRunning = false;

            if (_simulatorLink != null)
            {
                _simulatorLink.StopSimulation();
                _simulatorLink.Release();
            }


            base.Dispose();
        }
    }
}
