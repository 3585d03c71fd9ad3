/*
 * Drives a PcXSim simulator host over OPC through five command tags that are added alongside the
 * project's own variables. Each command is a handshake. A tag is set, Writer pushes it, and Reader
 * is polled with a growing sleep until the server resets the tag to 0. The step, save and load
 * paths share _SnapshotCounter, which holds the last snapshot number used. The command fields are
 * assigned only in LoadVariables_InjectExtraVariables, so every method that reads them depends on
 * that call having run.
 */
using System;
using System.IO;
using System.Linq;
using IS.Core;
using IS.Helper;
using System.Threading;

namespace IS.Communication
{
    public class CommunicationPCXSim : CommunicationOpc
    {        
        private VariableOpc _controlSimcmdRun;
        private VariableOpc _controlSimcmdDeltat;
        private VariableOpc _controlSimcmdIcCommand;
        private VariableOpc _controlSimcmdIcNum;
        private VariableOpc _controlSimcmdStatus;
        /// <summary>
        /// Last snapshot slot used, kept in the range 1 to 99 by the constructor check and the wrap
        /// in SaveSnapshot; 0 means none yet.
        /// </summary>
        private int _SnapshotCounter;

        public CommunicationPCXSim(Project project)
            : base(project)
		{
            // A configured snapshot ID is applied only if it parses as an integer from 1 to 99.
            // For example "150" or "abc" is ignored and the counter stays 0, so the first save
            // uses slot 1.
            if (!string.IsNullOrEmpty(project.Globals.OPCSnapshotID))
            {
                int snapshot=0;
                if (int.TryParse(project.Globals.OPCSnapshotID, out snapshot)) {
                    if (snapshot > 0 && snapshot < 100)
                    {
                        _SnapshotCounter = snapshot;
                        LoadSnapshot(snapshot);
                    }
                }
            }            
		}
        internal override void SetModuleName()
        {
            module_name = "PCXSIM";
        }
        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                // Exceptions from the base connection setup are caught below and turned into a
                // false result after logging.
                base.EstablishCommunication(project);
                if (project.Globals.ExecuteStepByStep)
                {
                    // ExecuteNextStep refuses to run unless this value is set, so step-by-step
                    // execution only works when the project enables it here.
                    _stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
                }
                return true;
            }
            catch (Exception exc)
            {
                Traza(exc);
                return false;
            }       
        }

        internal override void LoadVariables_InjectExtraVariables(Project project)
        {
            // Each command tag copies PAR1 and PAR2 from the first existing variable. Adding the
            // tags to Variables lets the shared Reader and Writer calls carry them along with the
            // project's values.
            Variable v1 = this.Variables.FirstOrDefault();
            _controlSimcmdRun = new VariableOpc("") { HysysVar = "PCXSIM.CONTROL.SIMCMD.RUN", PAR1 = v1.PAR1, PAR2 = v1.PAR2 };
            this.Variables.Add(_controlSimcmdRun);         
            _controlSimcmdDeltat = new VariableOpc("") { HysysVar = "PCXSIM.CONTROL.SIMCMD.DELTAT",  PAR1 = v1.PAR1, PAR2 = v1.PAR2 };
            this.Variables.Add(_controlSimcmdDeltat);
            _controlSimcmdIcCommand = new VariableOpc("") { HysysVar = "PCXSIM.CONTROL.SIMCMD.ICCOMMAND", PAR1 = v1.PAR1, PAR2 = v1.PAR2 };
            this.Variables.Add(_controlSimcmdIcCommand);
            _controlSimcmdIcNum = new VariableOpc("") { HysysVar = "PCXSIM.CONTROL.SIMCMD.ICNUM",  PAR1 = v1.PAR1, PAR2 = v1.PAR2 };
            this.Variables.Add(_controlSimcmdIcNum);
            _controlSimcmdStatus= new VariableOpc("") { HysysVar = "PCXSIM.CONTROL.SIMCMD.STATUS", PAR1 = v1.PAR1, PAR2 = v1.PAR2 };
            this.Variables.Add(_controlSimcmdStatus);

           
        }
		public override void StartIntegrator()
		{           
            base.StartIntegrator();

        }
        public override void StopIntegrator()
		{
            base.StopIntegrator();               
	   }

        public override void ExecuteNextStep()
        {
            CancellationTokenSource cts1 = new CancellationTokenSource();
            CancellationToken token1 = cts1.Token;

            // _stepsToExecute is only set by EstablishCommunication when step-by-step mode is on.
            if (!_stepsToExecute.HasValue)
            {
                Traza("StepsToExecute have not been defined", LogType.EXCEPTION);
                return;
            }
            if (_stopThreads || !_integratorRunning) return;

            // An Invalid status on the run tag is taken to mean the server lacks the whole SIMCMD
            // group, so no command is sent.
            if (_controlSimcmdRun.Status == VariableStatus.Invalid)
            {
                string msg2 = "Simulation command tags (PCXSIM.CONTROL.SIMCMD.XXXXXX) cannot be found on the server side. Execution cannot continue.";
                Traza(msg2, LogType.EXCEPTION);
                return;
            }
            string msg1 = "Simulation command tags (PCXSIM.CONTROL.SIMCMD.XXXXXX) have been found on the server side. Execution can continue. (Status=" +
            _controlSimcmdRun.Status.ToString() + ").";
            Traza(msg1, LogType.INFO);



            Traza("Start executing a new cycle (OPC PcXSim)... Set CONTROL.SIMCMD.RUN=1", LogType.INFO);
            // The step size written to DELTAT comes directly from the project globals, not from
            // _stepsToExecute.
            _controlSimcmdDeltat.Value_ToSave = _Project.Globals.ExecuteStepByStep_Steps; 
            _controlSimcmdRun.Value=1;
            _controlSimcmdRun.Value_ToSave=1;
            // This write starts the cycle; the loop below polls for the server's reply.
            Writer(null, token1);

            // Waiting for Host Simulator to be ready
            int waitSleep = 50;
            while (true)
            {
                System.Threading.Thread.Sleep(waitSleep);
                // The sleep grows by 10% each pass, truncated to an int: 50, 55, 60, 66, 72 ms and
                // so on. This loop has no timeout and exits only on completion, _stopThreads or a
                // stopped integrator.
                waitSleep = (int)((double)waitSleep * 1.1);
                Reader(null,token1);  // update the status var
                if (_stopThreads || !_integratorRunning) return;
                // Completion needs both a read-back of 0 and no pending write in Value_ToSave, so
                // a stale 0 read before the write goes out does not end the wait.
                if (Injection.ConvertTo<double>(_controlSimcmdRun.Value) == 0 && _controlSimcmdRun.Value_ToSave==null)
                {
                    break;
                }
                else
                {
                    Traza(string.Format("PcXSim server is not ready yet. CONTROL.SIMCMD.RUN is still 1. Continue waiting {0} ms...", waitSleep), LogType.INFO);
                }
            }

            Traza("PcXSim server has finished. CONTROL.SIMCMD.RUN = 0", LogType.INFO);
            // A final read picks up the values the server produced during the cycle.
            Reader(null,token1); // update the status vars               

        }
       

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            // The base snapshot runs first and its result is ignored; only the PcXSim part decides
            // the return value.
            base.SaveSnapshot(folder_path, name, snapshotID);
            try
            {
                if (_controlSimcmdIcCommand.Status == VariableStatus.Invalid)
                {
                    string msg2 = "Simulation command tags (PCXSIM.CONTROL.SIMCMD.XXXXXX) cannot be found on the server side. Cannot save snapshot.";
                    Traza(msg2, LogType.EXCEPTION);
                    return false;
                }

                Traza("Start saving snapshot (OPC PcXSim)... Set CONTROL.SIMCMD.ICCOMMAND=1", LogType.INFO);
                _SnapshotCounter++;
                // Slots wrap from 99 back to 1, so after 99 saves older server-side snapshots are
                // reused. The slot number is written to ICNUM along with the save command
                // ICCOMMAND=1.
                if (_SnapshotCounter > 99) _SnapshotCounter = 1;
                _controlSimcmdIcNum.Value_ToSave = _SnapshotCounter;
                _controlSimcmdIcCommand.Value = 1;
                _controlSimcmdIcCommand.Value_ToSave=1;
                Writer(null, CancellationToken.None);

                Traza("PcXSim server has finished saving the snapshot. CONTROL.SIMCMD.ICCOMMAND = 0", LogType.INFO);

                // The marker file is named name@@snapshotID@@<safe Name>.pcxsim and holds only the
                // slot number. LoadSnapshot(string) later reads that number back.
                using (StreamWriter outputFile = new StreamWriter(Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.pcxsim", name, snapshotID, Injection.MakePathSafe(Name)))))
                {
                    outputFile.Write(_SnapshotCounter.ToString());
                }
                return true;
            }
            catch (Exception exc)
            {
                Traza(exc);
                return false;
            }

        }
        public override void LoadSnapshot(string path)
		{
            try
            {
                // LoadSnapshot_FindRightFile resolves the given path to the matching .pcxsim file.
                // A null, empty or missing result stops here.
                path = LoadSnapshot_FindRightFile(path, "pcxsim");
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    Traza("Cannot load snapshot for PCXSim. File does not exist.", LogType.EXCEPTION);
                    return;
                }
                string line="";
                using (StreamReader outputFile = new StreamReader(path))
                {
                    line=outputFile.ReadToEnd();
                }
                int snapshotID = 0;
                // The file must contain nothing but an integer. Surrounding text or extra lines
                // make TryParse fail. Unlike the constructor, no 1 to 99 range check is applied
                // here.
                if(!int.TryParse(line,out snapshotID))
                {
                    Traza("Cannot load snapshot for PCXSim. File content is unparseable.", LogType.EXCEPTION);
                    return;
                }
                LoadSnapshot(snapshotID);

            }
            catch (Exception exc)
            {
                Traza(exc);                
            }
		}
        /// <summary>
        /// Shared by the constructor and the file-based overload. It sends ICCOMMAND=2 with the
        /// slot in ICNUM and blocks until the server clears the command.
        /// </summary>
        private void LoadSnapshot(int snapshot)
        {
            CancellationTokenSource cts1 = new CancellationTokenSource();
            CancellationToken token1 = cts1.Token;

            try
            {
                if (_controlSimcmdIcCommand.Status == VariableStatus.Invalid)
                {
                    string msg2 = "Simulation command tags (PCXSIM.CONTROL.SIMCMD.XXXXXX) cannot be found on the server side. Cannot load snapshot.";
                    Traza(msg2, LogType.EXCEPTION);
                    return;
                }

                // The flag is raised for the whole wait, and the finally block lowers it on every
                // exit path, including timeout, stop and exceptions.
                this._isLoadingSnapshot = true;
                
                Traza("Start loading snapshot (OPC PcXSim)... Set CONTROL.SIMCMD.ICCOMMAND=2", LogType.INFO);

                _controlSimcmdIcNum.Value_ToSave = snapshot;
                _controlSimcmdIcCommand.Value = 2;
                _controlSimcmdIcCommand.Value_ToSave = 2;
                Writer(null, token1);

                // Waiting for Host Simulator to be ready
                int waitSleep = 500;
                int elapsed = 0;
                while (true)
                {
                    System.Threading.Thread.Sleep(waitSleep);
                    waitSleep = (int)((double)waitSleep * 1.1);
                    Reader(null, token1);    // updated the status var
                    // Only _stopThreads aborts this wait. The integrator state is not checked,
                    // because a load can happen while the integrator is stopped, for example from
                    // the constructor.
                    if (_stopThreads) return;
                    if (Injection.ConvertTo<double>(_controlSimcmdIcCommand.Value) == 0 && _controlSimcmdIcCommand.Value_ToSave==null)
                    {
                        break;
                    }
                    else
                    {
                        Traza(string.Format("PcXSim server has not finished loading the snapshot. CONTROL.SIMCMD.ICCOMMAND is still 2. Continue waiting {0} ms...", waitSleep), LogType.INFO);
                    }
                    // Elapsed adds the already increased sleep, so it runs slightly ahead of real
                    // time: after the first 500 ms sleep it holds 550. The 60 s limit is therefore
                    // reached a little early.
                    elapsed += waitSleep;
                    if (elapsed > 60 * 1000)
                    {
                        Traza("Timed out. PcXSim server has not finished loading the snapshot.", LogType.EXCEPTION);
                        return;
                    }
                }
                Traza("PcXSim server has finished loading the snapshot. CONTROL.SIMCMD.ICCOMMAND = 0", LogType.INFO);
                return;

            }
            catch (Exception exc)
            {
                Traza(exc);
                return;
            }
            finally
            {
                this._isLoadingSnapshot = false;
            }


    
        }
	}
}
