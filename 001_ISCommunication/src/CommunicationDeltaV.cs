/*
 * Drives a DeltaV simulation over OPC by adding five control variables under the workstation's
 * CONT path and writing values to them. Speed changes write the run factor to SIM_FACTOR.
 * Integrator start writes the saved factor and stop writes 0, but both skip this in step-by-step
 * mode. Snapshots are saved or loaded by writing a request code, a file name and SIM_INIT=1, then
 * polling with growing sleeps until the server clears SIM_INIT or about a minute passes. A
 * successful save leaves a small ".deltav" marker file holding the snapshot name, and loading
 * reads that name back and sends it as the load request.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    public class CommunicationDeltaV : CommunicationOpc
    {
        public CommunicationDeltaV(Project project) : base(project, true) { }

        /// <summary>
        /// These five handles stay null until LoadVariables_InjectExtraVariables creates them, so
        /// every method that writes them relies on that step having run first.
        /// </summary>
        private VariableOpc _SIM_FACTOR;
        private VariableOpc _SIM_REQUEST;
        private VariableOpc _SIM_FILE;
        private VariableOpc _SIM_INIT;
        private VariableOpc _SIM_ERROR;

        private string Worktation;

        /// <summary>
        /// Holds the last speed given to SetSpeed, starting at 1. StartIntegrator writes it back to
        /// SIM_FACTOR, so a restart after StopIntegrator wrote 0 restores the chosen speed.
        /// </summary>
        private double factor = 1;

        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                // Assigned before the base call because the injected variable paths are built from
                // this workstation name.
                Worktation = project.Globals.DeltaV_Workstation;
                base.EstablishCommunication(project);
                if (project.Globals.ExecuteStepByStep == true)
                {
                    _stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
                }
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex);
                return false;
            }
        }

        internal override void SetModuleName()
        {
            // For an OriginalZipPath of "C:\x\Plant.zip" this yields "[DeltaV-Plant]".
            module_name = string.Format("[{0}-{1}]","DeltaV",Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        public override void SetSpeed(double speed)
        {
            try
            {
                base.SetSpeed(speed);
                // The speed is written straight away, whether or not the integrator is running.
                // Only Value_ToSave and Timestamp are set here, not Value.
                _SIM_FACTOR.Value_ToSave = speed;
                _SIM_FACTOR.Timestamp = DateTime.UtcNow;
                factor = speed;
                // The token source is never cancelled here, so Writer gets a token that cannot
                // fire.
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                Writer(null, token);
                Traza(string.Format("Set speed changed to {0} sucessfully.", (object)speed), LogType.INFORMATION);
            }
            catch (Exception ex)
            {
                Traza(ex);
                return;
            }
        }

        internal override void LoadVariables_InjectExtraVariables(Project project)
        {
            // The first existing variable supplies PAR1 and PAR2 for all five injected ones. With
            // an empty list var is null and reading var.PAR1 throws a NullReferenceException.
            Variable var = Variables.FirstOrDefault();
            _SIM_FACTOR = new VariableOpc("")
            {
                HysysVar = string.Format("{0}/CONT/SIM_FACTOR", Worktation),
                ExpectedType = typeof(string),
                PAR1 = var.PAR1,
                PAR2 = var.PAR2
            };
            Variables.Add(_SIM_FACTOR);

            _SIM_REQUEST = new VariableOpc("")
            {
                HysysVar = string.Format("{0}/CONT/SIM_REQUEST", Worktation),
                ExpectedType = typeof(string),
                PAR1 = var.PAR1,
                PAR2 = var.PAR2
            };
            Variables.Add(_SIM_REQUEST);

            _SIM_FILE = new VariableOpc("")
            {
                HysysVar = string.Format("{0}/CONT/SIM_FILE", Worktation),
                ExpectedType = typeof(string),
                PAR1 = var.PAR1,
                PAR2 = var.PAR2
            };
            Variables.Add(_SIM_FILE);

            _SIM_ERROR = new VariableOpc("")
            {
                HysysVar = string.Format("{0}/CONT/SIM_ERROR", Worktation),
                ExpectedType = typeof(string),
                PAR1 = var.PAR1,
                PAR2 = var.PAR2
            };
            Variables.Add(_SIM_ERROR);

            _SIM_INIT = new VariableOpc("")
            {
                HysysVar = string.Format("{0}/CONT/SIM_INIT", Worktation),
                ExpectedType = typeof(string),
                PAR1 = var.PAR1,
                PAR2 = var.PAR2
            };
            Variables.Add(_SIM_INIT);

            // The count includes the five variables just added.
            Traza(string.Format("{0} variables loaded.", Variables.Count), LogType.SUCCESSFUL);
        }
        internal override void InitialisationFinished(Project project)
        {
            try
            {
                base.InitialisationFinished(project);
            }
            catch (Exception ex)
            {
                Traza(ex);
            }
        }

        public override void StartIntegrator()
        {
            base.StartIntegrator();
            // In step-by-step mode SIM_FACTOR is left untouched on start.
            if (_Project.Globals.ExecuteStepByStep == false)
            {
                Traza(string.Format("Starting integrator - setting SIM_FACTOR to {0}", factor), LogType.INFORMATION);
                _SIM_FACTOR.Value_ToSave = factor;
                _SIM_FACTOR.Value = factor;
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                Writer(null, token);
            }
        }

        public override void StopIntegrator()
        {

            base.StopIntegrator();
            if (_Project.Globals.ExecuteStepByStep == false)
            {
                Traza("Stopping integrator - setting SIM_FACTOR to 0", LogType.INFORMATION);
                _SIM_FACTOR.Value_ToSave = 0;
                _SIM_FACTOR.Value = 0;
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                Writer(null, token);
                // This method clears the running flag only in the non-step branch. SaveSnapshot
                // and LoadSnapshot refuse to run while it is true.
                _integratorRunning = false;
            }
        }

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            if (_integratorRunning == true)
            {
                MessageBox.Show("Please stop integrator.");
                return false;
            }
            base.SaveSnapshot(folder_path, name, snapshotID);
            try
            {
                CancellationTokenSource cts;
                CancellationToken token;

                // A non-zero SIM_ERROR aborts the save before any request is written. This check
                // comes after base.SaveSnapshot has already run.
                if (Injection.ConvertTo<int>(_SIM_ERROR.Value) != 0)
                {
                    string msg = string.Format("_SIM_ERROR = {0}", Injection.ConvertTo<int>(_SIM_ERROR.Value));
                    Traza(msg, LogType.ERROR);
                    return false;
                }

                Traza("Saving snapshot ...", LogType.INFORMATION);

                cts = new CancellationTokenSource();
                token = cts.Token;
                // Request code 9 is used for saving here, while LoadSnapshotString uses 10 for
                // loading.
                _SIM_REQUEST.Value_ToSave = (int)9;
                _SIM_REQUEST.Value = (int)9;
                _SIM_FILE.Value_ToSave = name;
                _SIM_FILE.Value = name;
                // Setting SIM_INIT to 1 starts the handshake, and the loop below waits for the
                // server to clear it.
                _SIM_INIT.Value_ToSave = (int)1;
                _SIM_INIT.Value = (int)1;
                Writer(null, token);

                // Wait until the DeltaV server has finished.
                int timeout = 500;
                // Trace of the backoff: the sleeps are 500, 550, 605, 665 ms and so on. elapsed
                // adds the next, already grown timeout rather than the one just slept. The 60000
                // ms limit is therefore passed after roughly 26 polls.
                int elapsed = 0;

                while (true)
                {
                    Thread.Sleep(timeout);
                    timeout = (int)(timeout*1.1);
                    Reader(null, token);
                    // Polling ends once SIM_INIT reads back as false after the Reader refresh.
                    if (_SIM_INIT.Value.ConvertTo<bool>() == false)
                    {
                        break;
                    }
                    
                    Traza(string.Format("DeltaV server has not finished saving the snapshot. SIM_INIT is still 1. Continue waiting {0} ms...", timeout), LogType.INFORMATION);
                    elapsed += timeout;

                    if (elapsed > 60 * 1000)
                    {
                        Traza("Timed out. DeltaV server is not ready yet. SIM_INIT is still 1.", LogType.ERROR);
                        // On timeout the save fails, so the marker file below is not written.
                        return false;
                    }
                }
                
                Traza("DeltaV server has finished saving the snapshot.", LogType.INFORMATION);

                // Save the temporary file for load snapshot.
                using (StreamWriter stream = new StreamWriter(Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.deltav", name, snapshotID, Name.MakePathSafe()))))
                {
                    stream.Write(name);
                }
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex);
                return false;
            }
        }

        /// <summary>
        /// Left empty, so deleting a snapshot sends nothing to the DeltaV server.
        /// </summary>
        public override void DeleteSnapshot() { }

        public override void LoadSnapshot(string path)
        {
            if (_integratorRunning == true)
            {
                AOTMessageService.HandleMessage("Please stop integrator.");
                return;
            }
            try
            {
                // The resolved marker file's content, the snapshot name written by SaveSnapshot,
                // becomes the SIM_FILE value for the load request.
                path = LoadSnapshot_FindRightFile(path, "deltav");
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    Traza("Cannot load snapshot. File does not exist.", LogType.ERROR);
                    return;
                }
                string snapshot = "";
                using (StreamReader stream = new StreamReader(path))
                {
                    snapshot = stream.ReadToEnd();
                }
                LoadSnapshotString(snapshot);
            }
            catch (Exception ex)
            {
                Traza(ex);
            }
        }

        private void LoadSnapshotString(string snapshot)
        {
            try
            {
                CancellationTokenSource cts;
                CancellationToken token;

                // The flag stays set for the whole request and wait, and the finally block clears
                // it even if an exception escapes.
                _isLoadingSnapshot = true;

                Traza("Loading snapshot ...", LogType.INFORMATION);
                cts = new CancellationTokenSource();
                token = cts.Token;
                _SIM_REQUEST.Value_ToSave = (int)10;
                _SIM_REQUEST.Value = (int)10;
                _SIM_FILE.Value_ToSave = snapshot;
                _SIM_FILE.Value = snapshot;
                _SIM_INIT.Value_ToSave = (int)1;
                _SIM_INIT.Value = (int)1;
                Writer(null, token);

                // Wait until the DeltaV server has finished.
                int timeout = 500;
                int elapsed = 0;

                while (true)
                {
                    Thread.Sleep(timeout);
                    timeout = (int)(timeout*1.1);
                    Reader(null, token);
                    if (_SIM_INIT.Value.ConvertTo<bool>() == false)
                    {
                        break;
                    }

                    Traza(string.Format("DeltaV server has not finished saving the snapshot. SIM_INIT is still 1. Continue waiting {0} ms...", timeout), LogType.INFORMATION);
                    elapsed += timeout;

                    if (elapsed > 60 * 1000)
                    {
                        Traza("Timed out. DeltaV server is not ready yet. SIM_INIT is still 1.", LogType.ERROR);
                        // Here a timeout only breaks out of the loop, so "Load snapshot finished."
                        // is still logged and the caller receives no failure signal.
                        break;
                    }
                }

                Traza("Load snapshot finished.", LogType.INFORMATION);
            }
            catch (Exception ex)
            {
                Traza(ex);
            }
            finally
            {
                _isLoadingSnapshot = false;
            }
        }
    }
}
