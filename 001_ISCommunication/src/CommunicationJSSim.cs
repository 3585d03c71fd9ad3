/*
 * Drives a JSSim simulation server over OPC by adding a fixed set of SCR.SimControl command tags
 * to the inherited variable list, then raising and polling those tags.
 * LoadVariables_InjectExtraVariables creates the tags and fills the fields, so every other method
 * depends on it having run first. Each command follows the same handshake: queue a value in
 * Value_ToSave, push it with Writer, then call Reader in a loop with growing sleeps until the
 * server reports the tag back as false. InitialisationFinished stops the server, waits for
 * READY_TO_RUN, sends speed and step size and can load a named snapshot. SaveSnapshot writes a
 * small .jssim marker file whose text LoadSnapshot later reads back as the snapshot name.
 */
using AspenTech.AspenOperatorTraining.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using IS.Helper;
using System.Threading;
using System.IO;
using System.Windows;
using IS.Core;


namespace IS.Communication
{
    /// <summary>
    /// Reuses the OPC base class for connection, reading and writing, and adds JSSim's tag-based
    /// command protocol on top.
    /// </summary>
    public class CommunicationJSSim : CommunicationOpc
    {
        /// <summary>
        /// Each field mirrors one server tag created in LoadVariables_InjectExtraVariables; the
        /// fields stay null until that method has run.
        /// </summary>
        private VariableOpc _controlSimcmdCurrentStateTxt;
        private VariableOpc _controlSimcmdRunning;
        private VariableOpc _controlSimcmdSimTimeUtcTxt;
        private VariableOpc _controlSimcmdSpeed;
        private VariableOpc _controlSimcmdStep;
        private VariableOpc _controlSimcmdStepSize;
        private VariableOpc _controlSimcmdUserMessage;
        private VariableOpc _controlSimcmdIC_Name;
        private VariableOpc _controlSimcmdLoad_IC;
        private VariableOpc _controlSimcmdSave_IC;
        private VariableOpc _controlSimcmdDeleteSnapshot;
        private VariableOpc _controlSimcmdReset;

        /// <summary>
        /// Passes the project and a fixed true flag to the OPC base constructor; no JSSim-specific
        /// setup happens here.
        /// </summary>
        public CommunicationJSSim(Project project)
            : base(project, true)
        {

        }

        /// <summary>
        /// Returns false only when the base connection or the globals lookup throws; the exception
        /// text is logged rather than rethrown.
        /// </summary>
        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                base.EstablishCommunication(project);

                if (project.Globals.ExecuteStepByStep)
                {
                    // _stepsToExecute is assigned only in step-by-step mode, and ExecuteNextStep
                    // throws while it is still null.
                    this._stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
                }

                return true;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error2);
                return false;
            }
        }

        internal override void SetModuleName()
        {
            // For example, a project zip named Plant.zip gives the module name "[JSSIM-Plant]".
            this.module_name = string.Format("[{0}-{1}]", "JSSIM", Path.GetFileNameWithoutExtension(this._Project.OriginalZipPath));
        }


        /// <summary>
        /// Any exception from the base call or the write is logged and swallowed, so callers get no
        /// signal that the speed was not applied.
        /// </summary>
        public override void SetSpeed(double speed)
        {
            CancellationTokenSource tcs = new CancellationTokenSource();
            CancellationToken token = tcs.Token;

            try
            {
                base.SetSpeed(speed);

                // Value_ToSave queues the speed for Writer, and the timestamp is stamped in UTC at
                // the moment of queuing.
                this._controlSimcmdSpeed.Value_ToSave = speed;
                this._controlSimcmdSpeed.Timestamp = DateTime.UtcNow;

                // The token comes from a local source that nothing cancels, so this write cannot
                // be cancelled from here.
                this.Writer(null, token);

                this.Traza(string.Format("Set speed changed to {0} sucessfully.", speed), LogType.Information1);
            }
            catch (Exception ex)
            {
                this.Traza(ex);
            }
        }


        internal override void LoadVariables_InjectExtraVariables(Project project)
        {
            // The first project variable supplies PAR1 and PAR2, so every command tag uses the
            // same connection parameters as it; an empty list leaves mainVar null and the first
            // property access below throws.
            Variable mainVar = this.Variables.FirstOrDefault();

            // ExpectedType tells the base class how to read the tag; Speed and StepSize below
            // leave it unset.
            this._controlSimcmdCurrentStateTxt = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/CurrentStateTxt",
                ExpectedType = typeof(string),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            // Adding each tag to Variables lets the base Reader and Writer handle it together with
            // the project's own variables.
            this.Variables.Add(this._controlSimcmdCurrentStateTxt);

            this._controlSimcmdRunning = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Running",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };
            this.Variables.Add(this._controlSimcmdRunning);

            this._controlSimcmdSimTimeUtcTxt = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/SimTimeUtcTxt",
                ExpectedType = typeof(string),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdSimTimeUtcTxt);

            this._controlSimcmdSpeed = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Speed",
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };
            this.Variables.Add(this._controlSimcmdSpeed);

            this._controlSimcmdStep = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Step",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdStep);

            this._controlSimcmdStepSize = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/StepSize",
                
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdStepSize);

            this._controlSimcmdUserMessage = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/UserMessage",
                ExpectedType = typeof(string),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdUserMessage);

            this._controlSimcmdIC_Name = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/IC_Name",
                ExpectedType = typeof(string),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdIC_Name);

            this._controlSimcmdLoad_IC = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Load_IC",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdLoad_IC);

            this._controlSimcmdSave_IC = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Save_IC",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };


            this.Variables.Add(this._controlSimcmdSave_IC);

            this._controlSimcmdDeleteSnapshot = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Delete_IC",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdDeleteSnapshot);

            this._controlSimcmdReset = new VariableOpc("")
            {
                HysysVar = "SCR.SimControl/Reset",
                ExpectedType = typeof(bool),
                PAR1 = mainVar.PAR1,
                PAR2 = mainVar.PAR2
            };

            this.Variables.Add(this._controlSimcmdReset);


            // The logged count includes the twelve command tags, so 40 project variables would be
            // logged as 52.
            this.Traza(string.Format("{0} variables loaded.", this.Variables.Count), LogType.Information2);
        }


        /// <summary>
        /// Initialisation order: base setup, pause, stop the run, wait for READY_TO_RUN, queue
        /// speed and step size, optionally load a snapshot, then one final write.
        /// </summary>
        internal override void InitialisationFinished(Project project)
        {
            try
            {
                base.InitialisationFinished(project);

                // A fixed 5-second pause before any command is sent to the server.
                System.Threading.Thread.Sleep(5000);

                Logs.CurrentLog.AddNew("Init JSSim server - Set SCR.SimControl/Running to False", LogType.Information1);

                // Setting Value updates the local copy at once, and Value_ToSave queues the same
                // value for the Writer call below.
                this._controlSimcmdRunning.Value_ToSave = false;
                this._controlSimcmdRunning.Value = false;

                CancellationTokenSource tcs = new CancellationTokenSource();
                CancellationToken token = tcs.Token;

                this.Writer(null, token);

                // Sleeps grow by 10% and are truncated to int: 50, 55, 60, 66… ms. After three
                // polls trial_time is 55+60+66=181. The loop gives up once the sum exceeds 60000.
                int wait_time = 50;
                int trial_time = 0;
                do
                {
                    Thread.Sleep(wait_time);
                    wait_time = (int)(wait_time * 1.1);

                    this.Reader(null, token);

                    // The tag name passed to ConvertTo identifies the variable being converted.
                    var simSystemState = _controlSimcmdCurrentStateTxt.Value.ConvertTo<string>("SCR.SimControl/CurrentStateTxt");

                    if (simSystemState == "READY_TO_RUN")
                    {
                        break;
                    }

                    Logs.CurrentLog.AddNew(string.Format("JSSim server is not ready yet. SCR.SimControl/CurrentStateTxt is {0}. Continue waiting {1} ms...", 
                        _controlSimcmdCurrentStateTxt.Value, wait_time), LogType.Information1);
                    // trial_time adds the already increased wait, so it runs one step ahead of the
                    // time actually slept.
                    trial_time += wait_time;

                } while (trial_time <= 60000);

                // A timeout is only logged; initialisation continues and still sends speed, step
                // size and the snapshot.
                if (trial_time > 60000)
                {
                    Logs.CurrentLog.AddNew(
                        "Timed out. JSSim server is not ready yet. SCR.SimControl/CurrentStateTxt is incorrect."
                        ,
                        LogType.Error2);
                }

                Logs.CurrentLog.AddNew(string.Format("Init JSSim server - Set SCR.SimControl/Speed to {0}", _Project.Globals.ExecuteStepByStep_Speed), LogType.Information1);

                // Speed and step size are only queued here; they reach the server with the final
                // Writer call.
                this._controlSimcmdSpeed.Value_ToSave = _Project.Globals.ExecuteStepByStep_Speed;

                Logs.CurrentLog.AddNew(string.Format("Init JSSim server - Set SCR.SimControl/StepSize to {0}", _Project.Globals.ExecuteStepByStep_Steps), LogType.Information1);

                this._controlSimcmdStepSize.Value_ToSave = _Project.Globals.ExecuteStepByStep_Steps;

                bool loadSnapshotFinished = false;
                // A non-empty OPCSnapshotID is passed directly as the IC name to load. An empty
                // one skips loading and triggers the warning below.
                if (!string.IsNullOrEmpty(project.Globals.OPCSnapshotID))
                {
                    loadSnapshotFinished = true;

                    LoadSnapshotString(project.Globals.OPCSnapshotID);

                    this.Traza(string.Format("Init JSSim server - Load Snapshot '{0}'", project.Globals.OPCSnapshotID), LogType.Information1);
                }

                if (!loadSnapshotFinished)
                {
                    this.Traza(string.Format("Init JSSim server cannot Load Snapshot '{0}'", project.Globals.OPCSnapshotID), LogType.Warning);
                }


                // Sends the queued speed and step size, which were written after any snapshot load
                // had finished.
                this.Writer(null, token);
            }
            catch (System.Exception e)
            {
                this.Traza(e);
            }
        }

        /// <summary>
        /// Continuous mode sets Running true only when the ExecuteStepByStep_Running flag is also
        /// set. Step mode raises Step once. If neither case applies, only the base method runs.
        /// </summary>
        public override void StartIntegrator()
        {
            base.StartIntegrator();

            if (!_Project.Globals.ExecuteStepByStep &&
                _Project.Globals.ExecuteStepByStep_Running)
            {
                this.Traza("Starting integrator - setting SCR.SimControl/Running to true", LogType.Information1);

                this._controlSimcmdRunning.Value_ToSave = true;
                this._controlSimcmdRunning.Value = true;

                CancellationTokenSource tcs = new CancellationTokenSource();
                CancellationToken token = tcs.Token;

                this.Writer(null, token);
            }
            else if (_Project.Globals.ExecuteStepByStep)
            {
                this.Traza("Starting integrator - setting SCR.SimControl/Step to true", LogType.Information1);

                // Value and Value_ToSave are both set so the local copy reads true before the
                // server replies.
                this._controlSimcmdStep.Value = true;

                this._controlSimcmdStep.Value_ToSave = true;

                CancellationTokenSource tcs = new CancellationTokenSource();
                CancellationToken token = tcs.Token;

                this.Writer(null, token);
            }
        }

        /// <summary>
        /// Running is cleared only outside step mode. In step mode only the base method runs, and
        /// _integratorRunning is not reset here.
        /// </summary>
        public override void StopIntegrator()
        {
            base.StopIntegrator();

            if (!_Project.Globals.ExecuteStepByStep)
            {
                this.Traza("Stopping integrator - setting SCR.SimControl/Running to false", LogType.Information1);

                this._controlSimcmdRunning.Value_ToSave = false;
                this._controlSimcmdRunning.Value = false;

                CancellationTokenSource tcs = new CancellationTokenSource();
                CancellationToken token = tcs.Token;

                this.Writer(null, token);

                // Clearing _integratorRunning makes later ExecuteNextStep calls return early and
                // lets snapshot save and load proceed.
                this._integratorRunning = false;
            }
        }

        /// <summary>
        /// Wraps the base read to log changes in the server state and message tags. The arguments e
        /// and token are not forwarded; base.Reader gets null and a local token instead.
        /// </summary>
        public override void Reader(JobPool.JobArguments e, CancellationToken token)
        {
            try
            {
                CancellationTokenSource tcs = new CancellationTokenSource();
                CancellationToken t = tcs.Token;

                // Values are captured before the base read so they can be compared with the values
                // read afterwards.
                var varsLookfor = this.Variables.Where(v => v.HysysVar == "SCR.SimControl/CurrentStateTxt" ||
                                                         v.HysysVar == "SCR.SimControl/UserMessage");
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                foreach (var item in varsLookfor)
                {
                    // If two variables share one of these tag names, Add throws on the duplicate
                    // key, and the catch below logs the exception.
                    dictValues.Add(item.HysysVar, item.Value);
                }

                base.Reader(null, t);

                foreach (var sv in dictValues)
                {
                    // The key came from Variables, so First finds the same tag the value was
                    // captured from.
                    Variable v = this.Variables.Where(x => x.HysysVar == sv.Key).First();

                    // object.Equals compares boxed values and handles nulls, so a change from null
                    // to "READY_TO_RUN" is logged too.
                    if (!object.Equals(sv.Value, v.Value))
                    {
                        Traza(string.Format("{0} has changed {1}->{2}.", sv.Key, sv.Value, v.Value),
                            LogType.Information1);
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.Traza(ex);
            }
        }

        /// <summary>
        /// Runs one simulation cycle: checks preconditions, raises Step in step mode, then polls
        /// until the server clears Step and logs the returned state.
        /// </summary>
        public override void ExecuteNextStep()
        {
            if (this._stepsToExecute == null)
            {
                throw new Exception(
                    @"StepsToExecute have not been defined");
            }

            // Returns silently while threads are stopping or the integrator is not running; only a
            // missing step count throws.
            if (
                this._stopThreads
                || !this._integratorRunning
                )
            {
                return;
            }

            
            // An Invalid status on the Step tag is treated as proof that the whole SCR.SimControl
            // tag set is missing on the server, and the cycle aborts with an exception.
            if (this._controlSimcmdStep.Status == VariableStatus.Invalid)
            {
                string msg =
                    @"Simulation command tags (SCR.SimControl/XXXXXX) cannot be found on the server side. Execution cannot continue.";
                this.Traza(msg, LogType.Error2);

                throw new Exception(msg);
            }
            else
            {
                string msg2 =
                    @"Simulation command tags (SCR.SimControl/XXXXXX) have been found on the server side. Execution can continue. (Status=" + this._controlSimcmdStep.Status.ToString() + ").";
                this.Traza(msg2, LogType.Information1);
            }

            this.Traza(@"Start executing a new cycle (OPC JSSim)... Set SCR.SimControl/Step=true", LogType.Information1);

            // Outside step mode Step is not written, so the loop only waits for the server-side
            // Step value to read false.
            if (_Project.Globals.ExecuteStepByStep)
            {
                this._controlSimcmdStep.Value = true;
                this._controlSimcmdStep.Value_ToSave = true;
                this.Writer(null, CancellationToken.None);
            }

            int wait_time = 50;
            int trial_time = 0;

            CancellationTokenSource tcs = new CancellationTokenSource();
            CancellationToken token = tcs.Token;

            do
            {
                Thread.Sleep(wait_time);
                wait_time = (int)(wait_time * 1.1);

                this.Reader(null, token);

                // The loop ends only when the server reports Step false and nothing is still
                // queued for Step in Value_ToSave.
                if (!(bool)_controlSimcmdStep.Value.ConvertTo<bool>("SCR.SimControl/Step")
                       &&
                       _controlSimcmdStep.Value_ToSave == null)
                {
                    break;
                }

                Traza(string.Format(@"JSSim server is not ready yet. SCR.SimControl/Step is still true. Continue waiting {0} ms...", wait_time), LogType.Information1);
                trial_time += wait_time;

            } while (trial_time <= 60000);

            // A timeout is logged as an error but does not stop the method; the "finished" message
            // and the final read still follow.
            if (trial_time > 60000)
            {
                Traza(
                   @"Timed out. JSSim server is not ready yet. SCR.SimControl/Step is still true."
                   ,
                   LogType.Error2);
            }

            Traza(@"JSSim server has finished. SCR.SimControl/Step = false", LogType.Information1);

            // One more read so the values logged below reflect the state after the cycle.
            this.Reader(null, token);

            Traza(string.Format(@"JSSim server has returned '{0}' for SCR.SimControl/CurrentStateTxt", _controlSimcmdCurrentStateTxt.Value), LogType.Information1);
            Traza(string.Format(@"JSSim server has returned '{0}' for SCR.SimControl/SimTimeUtcTxt", _controlSimcmdSimTimeUtcTxt.Value), LogType.Information1);
            Traza(string.Format(@"JSSim server has returned '{0}' for SCR.SimControl/UserMessage", _controlSimcmdUserMessage.Value), LogType.Information1);
            Traza(string.Format(@"JSSim server has returned '{0}' for SCR.SimControl/IC_Name", _controlSimcmdIC_Name.Value), LogType.Information1);
            Traza(string.Format(@"JSSim server has returned '{0}' for SCR.SimControl/UserMessage", _controlSimcmdUserMessage.Value), LogType.Information1);
        }

        /// <summary>
        /// Refuses while the integrator runs and reports that with a message box. Otherwise it asks
        /// the server to save under the given name and then writes a marker file that LoadSnapshot
        /// can locate later.
        /// </summary>
        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            if (this._integratorRunning)
            {
                System.Windows.MessageBox.Show(
                    "Please stop integrator.",
                    AOTResource.PROGRAM_NAME,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            // The base save runs before the Save_IC check, so its work is done even when this
            // method then returns false.
            base.SaveSnapshot(folder_path, name, snapshotID);

            try
            {
                CancellationTokenSource temp = new CancellationTokenSource();
                CancellationToken token = temp.Token;

                // Without a valid Save_IC tag the method returns false before anything is sent to
                // the server.
                if (this._controlSimcmdSave_IC.Status == VariableStatus.Invalid)
                {
                    string msg =
                        @"Simulation command tags (SCR.SimControl/Save_IC) cannot be found on the server side. Cannot save snapshot.";
                    this.Traza(msg, LogType.Error2);

                    return false;
                }

                this.Traza(@"Start saving snapshot (OPC JSSim)... Set SCR.SimControl/Save_IC=true", LogType.Information1);

                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken t = cts.Token;

                // Any queued Step value is cleared so the name write below carries only the IC
                // name.
                this._controlSimcmdStep.Value_ToSave = null;
                // The name is written in its own call before Save_IC is raised, so the server
                // holds the name when the save command arrives.
                this._controlSimcmdIC_Name.Value_ToSave = name;

                this.Writer(null, t);


                this._controlSimcmdSave_IC.Value = true;
                this._controlSimcmdSave_IC.Value_ToSave = true;

                this.Writer(null, t);

                // Same growing poll as elsewhere but starting at 500 ms: 550, 605, 665… ms are
                // added, reaching 1820 after three polls.
                int wait_time = 500;
                int trial_time = 0;
                do
                {
                    Thread.Sleep(wait_time);
                    wait_time = (int)(wait_time * 1.1);

                    this.Reader(null, token);

                    if (!(bool)_controlSimcmdSave_IC.Value.ConvertTo<bool>("SCR.SimControl/Save_IC") &&
                       _controlSimcmdSave_IC.Value_ToSave == null)
                    {
                        break;
                    }

                    Traza(string.Format(@"JSSim server has not finished saving the snapshot. SCR.SimControl/Save_IC is still true. Continue waiting {0} ms...", wait_time), LogType.Information1);
                    trial_time += wait_time;

                } while (trial_time <= 60000);

                if (trial_time > 60000)
                {
                    Traza(
                    @"Timed out. JSSim server is not ready yet. SCR.SimControl/Save_IC is still true."
                    ,
                    LogType.Error2);
                }

                // The marker file is named name@@snapshotID@@<path-safe connection name>.jssim and
                // contains only the snapshot name, for example "Startup@@7@@….jssim" holding
                // "Startup".
                Traza(@"JSSim server has finished saving the snapshot. SCR.SimControl/Save_IC = false", LogType.Information1);

                // create a writer and open the file
                using (StreamWriter tw = new StreamWriter(Path.Combine(folder_path,
                string.Format("{0}@@{1}@@{2}.jssim", name, snapshotID, IS.Helper.Injection.MakePathSafe(this.Name))
                )))
                {
                    // write a line of text to the file
                    tw.Write(name);
                }

                // Returns true even if the poll above timed out; false comes only from a running
                // integrator, a missing tag or an exception.
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex);

                return false;
            }
        }


        /// <summary>
        /// Raises Delete_IC with a single write. It neither sets IC_Name first nor waits for the
        /// server to clear the flag.
        /// </summary>
        public override void DeleteSnapshot()
        {
            CancellationTokenSource tcs = new CancellationTokenSource();
            CancellationToken token = tcs.Token;

            this._controlSimcmdDeleteSnapshot.Value = true;
            this._controlSimcmdDeleteSnapshot.Value_ToSave = true;

            this.Writer(null, token);

            this.Traza("Delete snapshot.", LogType.Information1);

        }

        /// <summary>
        /// Raises the Reset tag with a fresh UTC timestamp and returns without polling for
        /// completion.
        /// </summary>
        public override void Reset()
        {
            CancellationTokenSource tcs = new CancellationTokenSource();
            CancellationToken token = tcs.Token;

            this._controlSimcmdReset.Value = true;
            this._controlSimcmdReset.Value_ToSave = true;
            this._controlSimcmdReset.Timestamp = DateTime.UtcNow;

            this.Writer(null, token);

            this.Traza("Reset.", LogType.Information1);
        }

        /// <summary>
        /// Refuses while the integrator runs, reporting through AOTMessageService rather than a
        /// message box. It then finds the matching .jssim file and passes its whole text, the name
        /// SaveSnapshot wrote, to LoadSnapshotString.
        /// </summary>
        public override void LoadSnapshot(string path)
        {
            if (this._integratorRunning)
            {
                AOTMessageService.HandleMessage("Please stop integrator.");
                return;
            }


            try
            {
                // Picks the file with the "jssim" extension that corresponds to the given path; an
                // empty result or a missing file is logged and ends the load.
                path = LoadSnapshot_FindRightFile(path, "jssim");

                if (string.IsNullOrEmpty(path)
                    ||
                    !File.Exists(path))
                {
                    Traza("Cannot load snapshot for JSSim. File does not exist.", LogType.Error2);
                    return;
                }

                string textPars = "";


                using (StreamReader sr = new StreamReader(path))
                {
                    textPars = sr.ReadToEnd();
                }

                this.LoadSnapshotString(textPars);
            }
            catch (Exception ex)
            {
                Traza(ex);
            }
        }

        /// <summary>
        /// Loads the server snapshot whose IC name is given by snapshot. It is called with file
        /// text from LoadSnapshot, or with OPCSnapshotID during initialisation.
        /// </summary>
        private void LoadSnapshotString(string snapshot)
        {
            try
            {

                // A missing Load_IC tag ends the load before _isLoadingSnapshot is set; the
                // finally block still runs and leaves it false.
                if (this._controlSimcmdLoad_IC.Status == VariableStatus.Invalid)
                {
                    string msg =
                        @"Simulation command tags (SCR.SimControl/Load_IC) cannot be found on the server side. Cannot load snapshot.";
                    this.Traza(msg, LogType.Error2);

                    return;                    
                }

                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;

                // Marks a load in progress for the duration; the finally block clears it on
                // success, timeout or exception.
                this._isLoadingSnapshot = true;

                this.Traza(@"Start loading snapshot (OPC JSSim)... Set SCR.SimControl/Load_IC=true", LogType.Information1);


                // As in SaveSnapshot, the queued Step value is cleared and the name is written
                // before the command flag is raised.
                this._controlSimcmdStep.Value_ToSave = null;
                this._controlSimcmdIC_Name.Value_ToSave = snapshot;

                this.Writer(null, token);


                this._controlSimcmdLoad_IC.Value = true;
                this._controlSimcmdLoad_IC.Value_ToSave = true;

                this.Writer(null, token);

                int wait_time = 500;
                int trial_time = 0;
                do
                {
                    Thread.Sleep(wait_time);
                    wait_time = (int)(wait_time * 1.1);

                    this.Reader(null, token);

                    // Unlike the save poll, this one also requires the server to report
                    // READY_TO_RUN, so a cleared Load_IC alone does not end the wait.
                    if (!(bool)this._controlSimcmdLoad_IC.Value.ConvertTo<bool>("SCR.SimControl/Load_IC") &&
                       this._controlSimcmdLoad_IC.Value_ToSave == null &&
                       this._controlSimcmdCurrentStateTxt.Value.ConvertTo<string>("SCR.SimControl/CurrentStateTxt") == "READY_TO_RUN")
                    {
                        break;
                    }

                    Traza(
                        string.Format(
                            @"JSSim server has not finished loading the snapshot. SCR.SimControl/Load_IC is still true and not READY_TO_RUN. Continue waiting {0} ms...", 
                            wait_time), LogType.Information1);
                    trial_time += wait_time;

                } while (trial_time <= 60000);

                // A timeout is only logged, and the "finished loading" message below is still
                // written.
                if (trial_time > 60000)
                {
                    Traza(
                    @"Timed out."
                    ,
                    LogType.Error2);
                }

                Traza(@"JSSim server has finished loading the snapshot.", LogType.Information1);

                return;
            }
            catch (Exception ex)
            {
                Traza(ex);
                return;
            }
            finally
            {
                this._isLoadingSnapshot = false;
            }
        }
    }
}
