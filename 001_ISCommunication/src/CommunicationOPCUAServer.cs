/*
 * Runs a simulation project's variables through an OPC UA server process that sits alongside it,
 * reached over a local named-pipe service channel. LoadVariables gives every variable read-write
 * access and its default value. It splits the variables into blocks keyed by trimmed tag, opens
 * the channel and pushes the first values. While the integrator runs, each cycle first reads the
 * values clients have written, then pushes every variable's value back to the server, then checks
 * alarms. Each stage is bounded by a timeout. Channel faults during reading or writing reopen the
 * channel, and snapshots save and restore variable values as XML files.
 */
using IS.Core;
using IS.Helper;
using static IS.Helper.JobPool;
using IS.OpcServerShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;

namespace IS.Communication
{
    public class CommunicationOPCUAServer : CommunicationBase
    {
        #region Atributos
        /// <summary>
        /// Service channel to the server process. Null means not connected, which is the only
        /// condition IsChannelReady tests, so a faulted but non-null channel still counts as ready
        /// until a call on it throws.
        /// </summary>
        private IServerAccessChn _opc_server_access = null;
        /// <summary>
        /// Variables grouped into dictionaries of at most 100 entries, keyed by trimmed HysysVar.
        /// Each dictionary becomes one SetItemValues call, both in SetItems and in Writer.
        /// </summary>
        private List<Dictionary<string, Variable>> _variableBlocks;
        /// <summary>
        /// Cancellation source for the integrator loop. It is created only when StartIntegrator
        /// runs outside manager mode, and StopIntegrator cancels it only then.
        /// </summary>
        private CancellationTokenSource ts = null;
        private CancellationToken ct;
        private Task taskIntegrator;
        #endregion

        #region Constructor
        public CommunicationOPCUAServer(Project project, bool connect = true)
            : base(project, connect)
        {
        }
        #endregion

        internal override void SetModuleName()
        {
            // For an OriginalZipPath ending in "plant.zip" this yields "[OPCUAServer-plant]".
            module_name = $"[{"OPCUAServer"}-{Path.GetFileNameWithoutExtension(_Project.OriginalZipPath)}]";
        }
        internal override void CheckArguments(Project project)
        {
            base.CheckArguments(project);
        }
        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                Traza("trying to establish opc ua server communication ....", LogType.INFO);
                // StartServerProcess logs and swallows its own errors, so reaching the return
                // means only that no exception escaped, not that the server is up.
                StartServerProcess();
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.ERROR);
                return false;
            }
        }

        private void StartServerProcess()
        {
            try
            {
                Process[] localByName = Process.GetProcessesByName("uaPLUS.Net4");
                // Exactly one running instance is left alone. With none, or with two or more,
                // every instance found is killed and the service is started again, so duplicates
                // are replaced by a single fresh one.
                if (localByName.Length != 1)
                {
                    foreach (var pr in localByName)
                    {
                        pr.Kill();
                    }
                    WinServiceTools.StartService("uaPLUS.Net4", 0);
                    Traza("Started OPC UA server process.", LogType.INFO);
                }
            }
            catch (Exception e)
            {
                Traza(string.Format("Start opc ua server process error. '{0}'.", e.Message), LogType.ERROR);
            }

        }
        private void OpenChannel()
        {

            // Counts connection attempts across the loop and is reported in the failure messages.
            int reintentos = 0;
            try
            {
                ChannelFactory<IServerAccessChn> factory = null;
                EndpointAddress ep = null;
                factory = new ChannelFactory<IServerAccessChn>(new NetNamedPipeBinding());
                ep = new EndpointAddress("net.pipe://localhost/UAServerAccess");

                Stopwatch sw = new Stopwatch();
                // Two limits bound the loop: 20 seconds on this stopwatch, or more than 100
                // attempts with a 100 ms sleep before each. Whichever is reached first ends the
                // retries.
                int timeout = 20000;
                sw.Start();
                while (true)
                {
                    try
                    {
                        if (sw.ElapsedMilliseconds > timeout)
                        {
                            // Reaching the time limit clears the channel so that the check after
                            // the loop reports the failure.
                            _opc_server_access = null;
                            break;
                        }

                        reintentos++;
                        System.Threading.Thread.Sleep(100);
                        // Giving up here keeps the old channel, so the next cycle's call fails
                        // and tries again, but the failure is reported, not a connection.
                        if (reintentos > 100)
                        {
                            error = true;
                            Traza(string.Format("OpenChannel error after '{0}' tries.", reintentos), LogType.ERROR);
                            return;
                        }
                        IServerAccessChn channel = factory.CreateChannel(ep);
                        // A channel is only kept once the server answers IsRunning. An exception
                        // from a server not yet listening is caught below and the loop retries.
                        if (channel.IsRunning())
                        {
                            _opc_server_access = channel;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Attempt failures flag the error and loop again. The flag is cleared at
                        // the end only when a channel was obtained.
                        error = true;
                        Traza(string.Format("OpenChannel error '{0}'.", e.Message), LogType.CONSOLE_AND_FILE);
                    }
                }

                if (_opc_server_access != null)
                {
                    // Prueba conexione...

                    var opc = new OpcServerItemDefs();
                    // Sends an empty item set as a first call over the new channel. If it throws,
                    // the outer catch flags the error but leaves the channel assigned.
                    _opc_server_access.SetItemValues(opc);

                }
            }
            catch (Exception ex)
            {
                error = true;
                Traza(ex);
            }
            if (_opc_server_access == null)
            {
                error = true;
                Traza(
                    string.Format("OpenChannel error after '{0}' tries.", reintentos),
                    LogType.ERROR);
                return;
            }
            else
            {
                Traza("Connected to OPC UA server.", LogType.INFO);
            }
            // Reached only with a live channel, so a successful reconnect clears an earlier error
            // flag.
            error = false;
        }

        private bool IsChannelReady()
        {
            return _opc_server_access != null;
        }

        public void SetItems()
        {
            try
            {
                if (!IsChannelReady())
                {
                    Traza("Pair connection not opened for population tags.", LogType.WARNING);
                    return;
                }
                // Without a channel the method returns above and the server gets no initial
                // values; the first Writer cycle with a channel sends them.
                foreach (Dictionary<string, Variable> block in _variableBlocks)
                {
                    OpcServerItemDefs opc = new OpcServerItemDefs();
                    foreach (KeyValuePair<string, Variable> item in block)
                    {
                        // Access is the variable's status as a short but never below 1. Status
                        // ReadWrite, which LoadVariables assigns to all, passes through as its
                        // numeric value when that is above 1.
                        short tag_access = 1;
                        if ((short)item.Value.Status > tag_access)
                        {
                            tag_access = (short)item.Value.Status;
                        }
                        // The handle is the tag's string hash code, so two tags with colliding
                        // hashes get the same handle. The value sent is the variable's current
                        // Value.
                        opc.Add(new OpcServerItemDef { ID = item.Key, Handle = item.Key.GetHashCode(), Access = tag_access, Quality = 192, Value = item.Value.Value });
                    }
                    _opc_server_access.SetItemValues(opc);

                }
            }
            catch (Exception e)
            {
                Traza(string.Format("SetItems error. '{0}'.", e.Message), LogType.ERROR);
            }

        }

        internal override void LoadVariables(Project project)
        {
            try
            {
                Variables = new VariablesOpc(project.Tags, _Project.OriginalZipPath);
                foreach (Variable v in Variables)
                {
                    // Every variable starts as read-write with its default value, before any block
                    // or channel exists.
                    v.Status = VariableStatus.ReadWrite;
                    v.Value = v.DefaultValue;
                }
                _variableBlocks = new List<Dictionary<string, Variable>>();
                Dictionary<string, Variable> localDictionary = null;
                foreach (Variable v in Variables)
                {
                    // A new block starts when none exists yet or the current one already holds 100
                    // entries. For example, 250 variables give blocks of 100, 100 and 50.
                    if (localDictionary == null || localDictionary.Count > 99)
                    {
                        localDictionary = new Dictionary<string, Variable>();
                        _variableBlocks.Add(localDictionary);
                    }
                    string var_uatag = v.HysysVar.Trim();
                    // Two variables whose HysysVar is the same after trimming make Add throw. The
                    // catch below then flags the error, and OpenChannel and SetItems are not
                    // reached.
                    localDictionary.Add(var_uatag, v);
                }
                Traza(
                    string.Format("{0} variables loaded.", Variables.Count),
                    LogType.DEBUG);
                // Connecting is deferred to here because SetItems needs both the blocks and the
                // channel.
                OpenChannel();
                SetItems();
            }
            catch (Exception ex)
            {
                error = true;
                Traza(string.Format("LoadVariables error. '{0}'.", ex.Message), LogType.ERROR);
            }

        }

        internal override void CheckVariables(Project project)
        {
            // Nothing to check.
        }

        internal virtual void LoadVariables_InjectExtraVariables(Project project)
        {

        }

        #region INTEGRATOR
        public override bool IsIntegratorRunning
        { get { return _integratorRunning; } }
        public override void StopIntegrator()
        {
            // In manager mode no loop task was started, so there is no source to cancel.
            if (!manager && ts != null)
            {
                ts.Cancel();
            }
            base.StopIntegrator();
        }

        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
        }

        public override void StartIntegrator()
        {
            base.StartIntegrator();
            // Set before the manager check, so IsIntegratorRunning reports true in manager mode
            // too, even though no loop runs there.
            _integratorRunning = true;

            if (manager)
            {
                return;
            }

            ts = new CancellationTokenSource();
            ct = ts.Token;
            // The loop token is also passed to StartNew, so a cancel before the task starts means
            // the loop body never runs.
            taskIntegrator = Task.Factory.StartNew(() =>
            {
                Stopwatch Clock = new Stopwatch();
                // Each stage of a cycle may take up to twice the configured read delay before it
                // is abandoned.
                int TimeOut = 2 * ConfigurationData.CurrentConfiguration.ThreadReadDelay;
                int tciclo = ConfigurationData.CurrentConfiguration.ThreadReadDelay;

                Traza($"StartIntegrator tciclo: {tciclo}ms. timeout: {TimeOut}ms.", LogType.INFO);

                try
                {
                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            Traza("Integrator stopped/cancelled.", LogType.INFO);
                            break;
                        }
                        Clock.Restart();
                        ReadWrite(tciclo, TimeOut);
                        Clock.Stop();

                        int tcomunicaciones = (int)Clock.ElapsedMilliseconds;
                        Traza($"t.total opc {tcomunicaciones}ms.", LogType.DEBUG);
                        if (tcomunicaciones > tciclo * 2)
                        {
                            Traza($"t.total ({tcomunicaciones}ms) > Timeout (2 x t.read) ({tciclo * 2}ms).", LogType.WARNING);
                        }
                        // Sleeps until the next multiple of the cycle time, measured from the
                        // cycle's start. With tciclo 500 and a 1200 ms cycle: (1200/500 + 1) * 500
                        // - 1200 = 300 ms. A cycle of exactly 1000 ms waits a full 500 ms, never
                        // zero.
                        int finalWaitTime = ((tcomunicaciones / tciclo) + 1) * tciclo - tcomunicaciones;
                        Traza($"Wait next read {finalWaitTime}ms.", LogType.DEBUG);
                        Thread.Sleep(finalWaitTime);
                    }
                }
                catch (AggregateException ex)
                {
                    foreach (Exception ex2 in ex.InnerExceptions)
                    {
                        Traza(ex.Message + " " + ex2.Message, LogType.DEBUG);
                    }
                }
            }, ct);
        }
        private void ReadWrite(int tciclo, int timeout)
        {
            // Read...
            CancellationTokenSource tsread = new CancellationTokenSource();
            CancellationToken tokenRead = tsread.Token;
            // One argument object is shared by the read, write and alarm stages of this cycle.
            JobArguments jb = new JobArguments();
            Task readTask = Task.Factory.StartNew(() =>
            {
                Reader(jb, tokenRead);
            }, tokenRead,
            TaskCreationOptions.None,
            TaskScheduler.Default);
            // Each stage gets its own timeout. Cancelling only stops a stage that polls its token.
            // Reader never checks it, so a timed-out read is waited for before the cycle ends.
            if (!readTask.Wait(timeout))
            {
                tsread.Cancel();
                // WaitAny does not throw when the cancel came before the read task started.
                Task.WaitAny(readTask);
                Traza("t.READ > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }
            // Write...
            CancellationTokenSource tswrite = new CancellationTokenSource();
            CancellationToken tokenWrite = tswrite.Token;
            // Started with no token, so the write task always runs. Its own token is only handed
            // to Writer, which polls it between items.
            Task writeTask = Task.Factory.StartNew(() =>
            {

                Writer(jb, tokenWrite);
            }, CancellationToken.None,
            TaskCreationOptions.None,
            TaskScheduler.Default);
            if (!writeTask.Wait(timeout))
            {
                tswrite.Cancel();
                // After cancelling, the cycle still waits for Writer to finish, which it does at
                // the next item it checks, so no write overlaps the next cycle's read.
                writeTask.Wait();
                Traza("t.WRITE > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }
            // Alarms...
            CancellationTokenSource tsalarm = new CancellationTokenSource();
            CancellationToken tokenAlarm = tsalarm.Token;
            // The alarm stage is skipped entirely when there are no alarms.
            if (Alarms.Any())
            {
                Task alarmTask = Task.Factory.StartNew(() =>
                {
                    AlarmChecker(jb, tokenAlarm);
                }, CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.Default);
                if (!alarmTask.Wait(timeout))
                {
                    // Unlike the other stages, a timed-out alarm check is not waited for, so it
                    // may still be running when the next cycle starts.
                    tsalarm.Cancel();
                    Traza("t.ALARM > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                    return;
                }
            }
        }
        public override void Writer(JobArguments e, CancellationToken ct)
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                #region Write
                // Pending local values are applied to Value first, so the push below sends them in
                // this same cycle.
                foreach (Variable item in Variables)
                {
                    // Update values in intermediate array...
                    if (item.Value_ToSave != null)
                    {
                        // A pending value that converts to -32768 is discarded, not applied, and
                        // Convert.ToInt32 rounds, so -32768.4 is discarded too. A value that
                        // cannot be converted is not the discard marker and is applied.
                        bool discard;
                        try
                        {
                            discard = Convert.ToInt32(item.Value_ToSave) == -32768;
                        }
                        catch (Exception)
                        {
                            discard = false;
                        }
                        if (discard)
                        {
                            item.Value_ToSave = null;
                        }
                        else
                        {
                            item.Value = item.Value_ToSave;
                            item.Timestamp = DateTime.UtcNow;
                            item.Value_ToSave = null;
                        }
                    }
                }
                // Without a channel, pending values are still applied locally but nothing is sent,
                // and no reconnect is attempted from here.
                if (IsChannelReady())
                {
                    foreach (Dictionary<string, Variable> block in _variableBlocks)
                    {
                        OpcServerItemDefs opc = new OpcServerItemDefs();
                        foreach (KeyValuePair<string, Variable> item in block)
                        {
                            // Cancellation is checked per item. Blocks already sent stay on the
                            // server, while the block being built is dropped, so a timeout can
                            // leave the server partly updated.
                            if (ct.IsCancellationRequested)
                            {
                                Traza("Writer cancelled by timeout.", LogType.DEBUG);
                                // Another thread decided to cancel
                                return;
                            }

                            short tag_access = 1;
                            if ((short)item.Value.Status > tag_access)
                            {
                                tag_access = (short)item.Value.Status;
                            }
                            opc.Add(new OpcServerItemDef { ID = item.Key, Handle = item.Key.GetHashCode(), Access = tag_access, Quality = 192, Value = item.Value.Value });
                        }
                        // Called once per block. As in SetItems, every variable is sent on every
                        // cycle, not only the ones that changed.
                        _opc_server_access.SetItemValues(opc);
                    }
                }
                #endregion
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                // Any WCF communication failure reconnects here. OpenChannel can block up to its
                // retry limit inside this write stage, which then usually exceeds the stage
                // timeout.
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The two catches above already handle their subtypes of CommunicationException,
                // and this one takes any other communication failure. All three reconnect the same
                // way.
                OpenChannel();
            }
            catch (Exception ex)
            {
                // Only non-communication errors set the flag here. After a communication failure
                // the flag's state comes from OpenChannel.
                error = true;
                Traza(string.Format("Writer error. '{0}'.", ex.Message), LogType.ERROR);
            }
            finally
            {
                sw.Stop();
                Traza(string.Format("Writer took {0} ms.", sw.ElapsedMilliseconds), LogType.DEBUG);
            }
        }

        public override void Reader(JobArguments e, CancellationToken token)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                if (IsChannelReady())
                {
                    // Returns the items clients have written, or null. Null, or an empty list,
                    // leaves every variable unchanged.
                    IList<OpcServerItemDef> values = _opc_server_access.GetItemValuesToSave();
                    if (values != null)
                    {
                        foreach (OpcServerItemDef item in values)
                        {
                            // Stays null when the item has no pending value or its value cannot be
                            // converted, and such items are skipped below.
                            double? value = null;
                            if (item.Value_ToSave != null)
                            {
                                if (item.Value_ToSave is double || item.Value_ToSave is double?)
                                {
                                    value = (double?)item.Value_ToSave;
                                }
                                else
                                {
                                    try
                                    {
                                        value = Convert.ToDouble(item.Value_ToSave);
                                    }
                                    catch (Exception)
                                    {
                                        Traza(string.Format("Writer couldn't convert '{0}' to double. Value ignored.", item.Value_ToSave), LogType.WARNING);
                                    }
                                }
                            }
                            if (value.HasValue)
                            {
                                Variable tmp = null;
                                // Linear search per returned item comparing the trimmed HysysVar
                                // with the item ID, the same key used for the blocks. An ID
                                // matching no variable is dropped silently.
                                foreach (Variable v in Variables)
                                {
                                    if (string.Equals(v.HysysVar.Trim(), item.ID))
                                    {
                                        tmp = v;
                                        break;
                                    }
                                }
                                if (tmp != null)
                                {
                                    // A value pending locally outranks the client's value. In that
                                    // case the local pending value becomes Value and the client's
                                    // write is discarded.
                                    if (tmp.Value_ToSave == null)
                                    {
                                        tmp.Value = value.Value;
                                    }
                                    else
                                    {
                                        tmp.Value = tmp.Value_ToSave;
                                        tmp.Value_ToSave = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                // Reconnection mirrors Writer. The token is never consulted here, which is why
                // ReadWrite waits for a timed-out read to end.
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                OpenChannel();
            }
            catch (Exception ex)
            {
                Traza(string.Format("Reader error. '{0}'.", ex.Message), LogType.ERROR);
            }
            finally
            {
                sw.Stop();
                Traza(string.Format("Reader took {0} ms.", sw.ElapsedMilliseconds), LogType.DEBUG);
            }
        }
        #endregion //INTEGRATOR

        /// <summary>
        /// Public with settable properties so XmlSerializer can write and read the snapshot list.
        /// </summary>
        public class SnapshotData
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            base.SaveSnapshot(folder_path, name, snapshotID);
            List<SnapshotData> datos = new List<SnapshotData>();
            foreach (Variable item in this.Variables)
            {
                datos.Add(new SnapshotData { Name = item.Name, Value = item.Value });
            }
            // For name "snap1" and a communication named "OPC1" the file is "snap1@@OPC1.opc".
            // File.Create replaces an existing file of that name.
            string ruta = Path.Combine(folder_path, string.Format("{0}@@{1}.opc", name, this.Name));
            var serializer = new XmlSerializer(typeof(List<SnapshotData>));
            // Errors while serializing or creating the file are not caught, so they reach the
            // caller instead of returning false.
            using (var stream = File.Create(ruta))
            {
                serializer.Serialize(stream, datos);
            }
            return true;
        }

        public override void LoadSnapshot(string path)
        {
            try
            {
                // Resolves the path to the snapshot file with the "opc" extension. The existence
                // check below covers the case where none is found.
                path = LoadSnapshot_FindRightFile(path, "opc");
                if (!File.Exists(path))
                {
                    Traza("LoadSnapshot - file doesn't exist.", LogType.ERROR);
                    return;
                }

                using (StreamReader sr = new StreamReader(path))
                {
                    XmlSerializer se = new XmlSerializer(typeof(List<SnapshotData>));

                    List<SnapshotData> opc = (List<SnapshotData>)se.Deserialize(sr);
                    // Entries are matched by Name, not by the trimmed HysysVar the server side
                    // uses.
                    foreach (SnapshotData dt in opc)
                    {
                        // An entry whose Name matches no variable is skipped.
                        Variable v2 = (from v in this.Variables
                                       where v.Name == dt.Name
                                       select v).FirstOrDefault();

                        if (v2 != null)
                            v2.Value = dt.Value;
                    }
                }
                Traza($"Snapshot {path} Loaded.", LogType.INFO);
            }
            catch (Exception e)
            {
                // Load errors go to this writer rather than Traza and are not rethrown.
                Injection.WriteLine(e);
            }
        }
        public override void ExecuteNextStep()
        {
            throw new NotImplementedException("Standard OPC server does not support execution step by step");
        }
        public override void Dispose()
        {
            // The integrator is stopped before base disposal, so its cancel happens while the
            // object is still intact.
            if (_integratorRunning)
                StopIntegrator();
            base.Dispose();
            // Clearing the channel makes IsChannelReady false, which turns later Reader and Writer
            // calls into no-ops.
            _opc_server_access = null;
        }

        public bool IsOPCServerRunning()
        {
            // True when any process with the server's name is running, including when several are.
            // StartServerProcess treats that case as needing a restart.
            return Process.GetProcessesByName("uaPLUS.Net4").Any();
        }
    }
}
