/*
 * Drives a process simulator through late-bound calls as an OPC communication channel.
 * EstablishCommunication creates the application object, opens the case file and fetches its
 * engine, then turns on the simulator's OPC server connection before the base class connects.
 * Afterwards, most simulator control goes through script lines passed to the engine's "eval"
 * method. StartIntegrator runs a background loop that calls ReadWrite once per configured read
 * period, and StopIntegrator cancels it. The snapshot methods save or recall .vmp files, and the
 * load methods re-read values afterwards.
 */
namespace IS.Communication
{
    using IS.Helper;
    using static IS.Helper.JobPool;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class CommunicationVMGSim : CommunicationOpc
    {
        /// <summary>
        /// Application object from Invocation.GetInstance; Visible, Recall, SaveAs and ShutDown are
        /// called on it.
        /// </summary>
        private object appVMG;
        /// <summary>
        /// The application's MainEngine, fetched after the case is opened; every "eval" command
        /// goes to it, so it must be set before the integrator, speed or snapshot methods run.
        /// </summary>
        private object engine;
        /// <summary>
        /// Last visibility value sent to the application, toggled by MakeVisible and reported by
        /// IsVisible.
        /// </summary>
        private bool visible;

        /// <summary>
        /// Cancellation for the loop started by StartIntegrator; it is replaced on each start and
        /// cancelled by StopIntegrator.
        /// </summary>
        private CancellationTokenSource ts;
        private CancellationToken ct;
        private Task taskIntegrator;

        private DateTime _lastTimeRead = DateTime.MinValue;
        private DateTime _lastTimeWrite = DateTime.MinValue;

        public CommunicationVMGSim(Core.Project project, bool connect = true) : base(project, connect)
        {
        }

        internal override void SetModuleName()
        {
            // The name is "[VMGSim-<zip name without extension>]", so an OriginalZipPath of
            // "cases/Plant.zip" gives "[VMGSim-Plant]".
            module_name = String.Format("[{0}-{1}]", "VMGSim", Path.GetFileNameWithoutExtension(_Project.OriginalZipPath
                ));
        }

        internal override void CheckArguments(Core.Project project)
        {
            // The base checks run first, and then both OPC settings must be non-empty; either
            // missing value throws a localised ArgumentException.
            base.CheckArguments(project);

            if (String.IsNullOrEmpty(project.Globals.OPCIPAddress))
            {
                throw new ArgumentException(IS.Helper.Localisation.LanguageDictionary.Translate("MESSAGE_COMMUNICATION_ARGUMENT_OPCIPADDRESS"));
            }

            if (String.IsNullOrEmpty(project.Globals.OPCServerName))
            {
                throw new ArgumentException(IS.Helper.Localisation.LanguageDictionary.Translate("MESSAGE_COMMUNICATION_ARGUMENT_OPCSERVERNAME"));
            }
        }


        internal override bool EstablishCommunication(Core.Project project)
        {
            try
            {
                appVMG = Invocation.GetInstance("VMGApp.VMGSim");
                
                visible = project.Globals.HysysVisible;
                Invocation.Set(appVMG, "Visible", visible);

                Traza("Connection established.", LogType.DEBUG);
                Traza("trying to open VMGSim project ....", LogType.DEBUG);
                // Short pause between making the application visible and opening the case.
                Thread.Sleep(500);

                // The case is opened from the project's temporary folder under the CaseName from
                // Globals; a null result from Recall is treated as a failed open.
                string aspenProjectPath = Path.Combine(project.TempFolderPath, project.Globals.CaseName);
                var recalled = Invocation.Invoke(appVMG, "Recall", new object[] { aspenProjectPath });
                if (recalled == null)
                {
                    Traza("Error to try to open project.", LogType.ERROR);
                    return false;
                }
                else
                {
                    Traza("project was opened ok.", LogType.DEBUG);
                }

                engine = Invocation.Get(appVMG, "MainEngine", typeof (object));

                // Any non-zero Acceleration sets the RealTime flag to 1, and zero sets it to 0.
                if(project.Globals.Acceleration != 0)
                {
                    Invocation.Invoke(engine, "eval", "/Integrator.RealTime = 1");
                }
                else
                {
                    Invocation.Invoke(engine, "eval", "/Integrator.RealTime = 0");
                }

                // The simulator's own OPC server connection is turned on and set to reconnect
                // automatically, with a 2 s wait before the base class connects to that server.
                Invocation.Invoke(engine, "eval", "/OPCSrvConn.Connect = 1");
                Invocation.Invoke(engine, "eval", "/OPCSrvConn.AutoConnect = 1");
                Thread.Sleep(2000);

                if (!base.EstablishCommunication(project))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Traza(e);
                return false;
            }
        }

        #region ABSTRACT METHODS IMPLEMENTATION
        public override void StopIntegrator()
        {
            _integratorRunning = false;
            // The run command is sent to the engine even when manager is set; only the
            // cancellation of the local loop and the base stop are skipped.
            Invocation.Invoke(engine, "eval", "/Integrator.IntegRun = 0");

            if (manager) return;

            if (ts != null) ts.Cancel();

            base.StopIntegrator();
        }

        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
            // The speed is applied as the integrator's RtScale after the base class records it.
            Invocation.Invoke(engine, "eval", String.Format("/Integrator.RtScale = {0}", speed));
            Traza(String.Format("Set speed changed to {0} sucessfully.", speed), LogType.DEBUG);
        }


        public override void StartIntegrator()
        {
            _integratorRunning = true;

            // When manager is set, only the running flag changes, and no loop or run command is
            // started here.
            if (manager) return;


            base.StartIntegrator();
            ts = new CancellationTokenSource();
            ct = ts.Token;
            taskIntegrator = Task.Factory.StartNew(() =>
            {
                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                // Each cycle is aligned to ThreadReadDelay, and each read, write or alarm stage
                // gets twice that value as its timeout.
                int tciclo = ConfigurationData.CurrentConfiguration.ThreadReadDelay;
                int timeout = 2 * tciclo;

                try
                {
                    Invocation.Invoke(engine, "eval", "/Integrator.IntegRun = 1");

                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            Traza("Integrator stopped/cancelled.", LogType.DEBUG);
                            break;
                        }

                        stopwatch.Restart();

                        ReadWrite(tciclo, timeout);

                        stopwatch.Stop();
                        int t_total = (int)stopwatch.ElapsedMilliseconds;
                        Traza(String.Format("t.total  {0}ms.", t_total), LogType.DATAVALUE);
                        if (t_total > tciclo * 2)
                        {
                            Traza(String.Format("t.total ({0}ms) > Timeout (2 x t.read) ({1}ms).", t_total, tciclo * 2), LogType.WARNING);
                        }
                        // Sleeps until the next multiple of tciclo after the cycle started; with
                        // tciclo 500, 120 ms gives (0+1)*500-120 = 380 ms, and 1200 ms gives
                        // (2+1)*500-1200 = 300 ms.
                        int delay = (t_total / tciclo + 1) * tciclo - t_total;
                        Traza(String.Format("Wait next read {0}ms.", delay), LogType.DATAVALUE);
                        Thread.Sleep(delay);
                    }
                }
                catch (AggregateException aggEx)
                {
                    _integratorRunning = false;
                    foreach (Exception x in aggEx.InnerExceptions)
                    {
                        Traza(aggEx.Message + " " + x.Message, LogType.ERROR);
                    }
                }
                catch (Exception e)
                {
                    _integratorRunning = false;
                    Traza(e);
                }
            }, ct);
        }
        #endregion

        #region Commun methods
        /// <summary>
        /// Runs one cycle: read, then write, then alarms, with each stage on its own task and
        /// waited on for up to timeout ms. The same jargs instance is passed through all three
        /// stages. A read timeout skips writing and alarms, and a write timeout skips alarms. A
        /// timed-out stage only receives a cancellation request, so its task may keep running.
        /// </summary>
        private void ReadWrite(int tciclo, int timeout)
        {

            CancellationTokenSource tsRead = new CancellationTokenSource();
            CancellationToken tokenRead = tsRead.Token;

            JobArguments jargs = new JobArguments();
            Task t_Read = Task.Factory.StartNew(() =>
            {
                Reader(jargs, tokenRead);
            }, tokenRead);
            bool isSafeRead = t_Read.Wait(timeout);
            if (!isSafeRead)
            {
                tsRead.Cancel();
                Traza("t.READ > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }

            CancellationTokenSource tsWR = new CancellationTokenSource();
            CancellationToken tokenWR = tsWR.Token;
            Task t_Write = Task.Factory.StartNew(() =>
            {
                Writer(jargs, tokenWR);
            }, tokenWR);
            bool isSafeWrite = t_Write.Wait(timeout);
            if (!isSafeWrite)
            {
                tsWR.Cancel();
                Traza("t.WRITE > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }

            CancellationTokenSource tsAlarm = new CancellationTokenSource();
            CancellationToken tokenAlarm = tsAlarm.Token;
            // The alarm stage only runs when Alarms has at least one entry.
            if (Alarms.Count() > 0)
            {
                Task t_Alarm = Task.Factory.StartNew(() =>
                {
                    AlarmChecker(jargs, tokenAlarm);
                }, tokenAlarm);
                bool isSafeAlarm = t_Alarm.Wait(timeout);
                if (!isSafeAlarm)
                {
                    tsAlarm.Cancel();
                    Traza("t.ALARM > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                }
            }
        }

        public bool IsVisible
        {
            get { return visible; }
        }

        public override void MakeVisible()
        {
            Thread threadToMake = null;
            // The flag is flipped before the property is set, so it holds the new value even if
            // setting it times out.
            visible = !visible;
            Task t = Task.Factory.StartNew(() =>
            {
                // Records the thread running the task so it can be aborted if the property set
                // does not return within 5 s.
                threadToMake = Thread.CurrentThread;
                Invocation.Set(appVMG, "Visible", visible);
            });
            bool isSafe = t.Wait(5 * 1000); // 5s Timeout
            if (!isSafe)
            {
                threadToMake.Abort();
                Traza("Making visible has finished by timeout (5s).", LogType.WARNING);
            }
        }

        public void SaveSnapshot2(string folder_path, string name, string snapshotID)
        {
            // The file name is "<name>@@<snapshotID>@@<path-safe Name>.vmp", for example
            // "Base@@7@@Line1.vmp" for name "Base", ID "7" and Name "Line1".
            string fileName = Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.vmp", name, snapshotID, Injection.MakePathSafe(Name)));
            // Saves through the application's SaveAs, while SaveSnapshot uses the engine's
            // Dyn_SaveAs command with the same file name.
            Invocation.Invoke(appVMG, "SaveAs", new object[] { fileName });
            Traza(string.Format("Snapshot {0} Saved.", fileName), LogType.DEBUG);
        }

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            string fileName = Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.vmp", name, snapshotID, Injection.MakePathSafe(Name)));
            Invocation.Invoke(engine, "eval", string.Format("/Snapshots.Dyn_SaveAs = {0}", fileName));
            Traza(string.Format("Snapshot {0} Saved.", fileName), LogType.DEBUG);
            // Returns true whenever the eval call returns without throwing; it does not check that
            // the file was written.
            return true;
        }

        public void LoadSnapshot2(string path)
        {
            CancellationTokenSource tsRead = new CancellationTokenSource();
            CancellationToken token = tsRead.Token;

            //if found a similar file name, but with other connection string...
            path = LoadSnapshot_FindRightFile(path, "vmp");

            if (!File.Exists(path))
            {
                Traza("LoadSnapshot - file doesn't exist.", LogType.ERROR);
                return;
            }

            // Reopens the whole snapshot through the application, which is why the OPC server
            // connection is turned on again and given 1 s before the values are read.
            var recalled = Invocation.Invoke(appVMG, "Recall", new object[] { path });
            if (recalled == null)
            {
                Traza("Error to try to open snapshot.", LogType.ERROR);
                return;
            }

            Invocation.Invoke(engine, "eval", "/OPCSrvConn.Connect = 1");
            Invocation.Invoke(engine, "eval", "/OPCSrvConn.AutoConnect = 1");
            Thread.Sleep(1000);
            // Reads once with no job arguments so the loaded values are picked up right after the
            // recall.
            Reader(null, token);
            Traza(string.Format("Snapshot {0} Loaded.", path), LogType.DEBUG);
        }

        public override void LoadSnapshot(string path)
        {
            CancellationTokenSource tsRead = new CancellationTokenSource();
            CancellationToken token = tsRead.Token;

            //if found a similar file name, but with other connection string...
            path = LoadSnapshot_FindRightFile(path, "vmp");

            if (!File.Exists(path))
            {
                Traza("LoadSnapshot - file doesn't exist.", LogType.ERROR);
                return;
            }

            // Recalls the dynamic snapshot through the engine, without reopening the case or
            // reconnecting OPC.
            Invocation.Invoke(engine, "eval", string.Format("/Snapshots.Dyn_Recall = {0}", path));
            Reader(null, token);
            Traza(string.Format("Snapshot {0} Loaded.", path), LogType.DEBUG);
        }

        public override void ExecuteNextStep()
        {
            // Stepping is not offered; this method always throws.
            throw new NotImplementedException("Standard OPC server does not support execution step by step");
        }

        public override void Dispose()
        {
            try
            {
                // Turns the simulator's OPC server connection off and waits 500 ms before shutting
                // the application down. Any error is logged, and the base disposal still runs
                // after the catch.
                Invocation.Invoke(engine, "eval", "/OPCSrvConn.Connect = 0");
                Invocation.Invoke(engine, "eval", "/OPCSrvConn.Disconnect = 1");
                Thread.Sleep(500);
                Invocation.Invoke(appVMG, "ShutDown");
                base.Dispose();
            }
            catch (Exception e)
            {
                Traza(e);
            }

            base.Dispose();
        }

        #endregion
    }
}
