/*
 * Publishes a project's variables through a separate OPC DA server process, reached over a WCF
 * named-pipe channel. Establishing communication makes sure that server runs; LoadVariables then
 * resets every variable to read/write with its default value, groups them into blocks of at most
 * 100 keyed by trimmed HysysVar, opens the channel and pushes the blocks. Once the integrator
 * starts, a background loop repeats each ThreadReadDelay: Reader applies values clients wrote on
 * the server, Writer applies pending local values and resends all blocks, and alarms are checked,
 * each phase limited to twice the cycle. A null _opc_server_access means no channel, and
 * communication errors in either phase reopen it. Snapshots store Name/Value pairs as XML.
 */
namespace IS.Communication
{
    using System;
	using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
	using System.Threading.Tasks;
    using System.Xml.Serialization;
    using IS.Core;
    using IS.Helper;
    using IS.OpcServerShared;

    public class CommunicationOPCServer: CommunicationBase
    {
        System.ServiceModel.ServiceHost serviceHost;
        /// <summary>
        /// Proxy for the server's access contract, set by OpenChannel or OpenChannel2 and cleared
        /// by Dispose or a timed-out open; IsChannelReady only tests it for null, so a broken
        /// channel shows up as an exception from its next call.
        /// </summary>
        IServerAccessChn _opc_server_access;
        OPCDA.NET.OpcServer _fake_opc_connection = null;

        /// <summary>
        /// Full path of the server executable, filled in by setAppSrv.
        /// </summary>
        private string _dansrv_path;

        /// <summary>
        /// Builds the executable path under MainAppPath and throws FileNotFoundException when the
        /// file is absent. StartServerProcess calls it outside its own try, so a missing executable
        /// reaches EstablishCommunication and makes it return false, while the later start-up
        /// errors are logged and swallowed.
        /// </summary>
        void setAppSrv()
        {
            var path = ApplicationSessionInformation.MainAppPath;
            var file = @"DAServer\DANSrvNet4.exe";

            _dansrv_path = Path.Combine(path, file);

            if (!File.Exists(_dansrv_path))
            { throw new FileNotFoundException(string.Format("'{0}' opc server executable does not exist in installation folder.", file)); }
        }

        /// <summary>
        /// Built by LoadVariables: each dictionary holds at most 100 variables keyed by their
        /// trimmed HysysVar, and each one becomes one SetItemValues call in SetItems and Writer.
        /// </summary>
        List<Dictionary<string, Variable>> _variableBlocks;

        public CommunicationOPCServer(Project project, bool connect = true) : base(project, connect)
        {
        }

        internal override void SetModuleName()
        {
            // For OriginalZipPath C:\work\Plant.zip this gives "[OPCServer-Plant]".
            module_name = string.Format("[{0}-{1}]", "OPCServer", Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

		internal override void CheckArguments(Project project)
		{
			// The base checks run first; then both the OPC address and the server name must be
			// non-empty, each failing with its own localized ArgumentException.
			base.CheckArguments(project);

			if (string.IsNullOrEmpty(project.Globals.OPCIPAddress))
			{ throw new ArgumentException(AspenTech.AspenOperatorTraining.Localization.AOTResource.MESSAGE_COMMUNICATION_ARGUMENT_OPCIPADDRESS); }

			if (string.IsNullOrEmpty(project.Globals.OPCServerName))
			{ throw new ArgumentException(AspenTech.AspenOperatorTraining.Localization.AOTResource.MESSAGE_COMMUNICATION_ARGUMENT_OPCSERVERNAME); }
		}

		/// <summary>
		/// Records the server name and makes sure the server process runs. Because
		/// StartServerProcess logs and swallows its own errors, true comes back even if the service
		/// start failed; only errors before that point, such as a missing executable, give false.
		/// </summary>
		internal override bool EstablishCommunication(Project project)
        {
            try {
                Traza("trying to establish communication ....", LogType.INFORMATION);
                opcServerName = project.Globals.OPCServerName;

                StartServerProcess();
                return true;
            } catch(Exception ex) {
                Traza(ex.ToString(), LogType.ERROR);
                return false;
            }
        }

        private void StartServerProcess()
        {
			setAppSrv();

			try {
				// Exactly one running DANSrvNet4 process is taken as a usable server and left
				// alone. With none or several, every one found is killed and the named Windows
				// service is started instead.
				Process[] appo = Process.GetProcessesByName("DANSrvNet4");

				if (appo.Length != 1) {
					foreach (Process p in appo) {
						p.Kill();
					}

					WinServiceTools.StartService("Aspen.AOT.OPCDA.11", 0);
					Traza("Started OPC DA server process.", LogType.INFORMATION);
				}
			} catch (Exception ex) {
				Traza(string.Format("Start server process error. '{0}'.", ex.Message), LogType.ERROR);
			}
        }

        /// <summary>
        /// Polls for a live channel: every try sleeps 100 ms, creates a new channel on the named
        /// pipe and asks IsRunning. It stops at the first running channel, after 20 s (clearing the
        /// channel), or after 100 tries (keeping the previous one). With 100 ms sleeps the try
        /// limit is reached after about 10 s unless calls are slow, so the 20 s timeout only
        /// matters when IsRunning calls take long. Reader and Writer also call it to reconnect,
        /// which blocks that phase meanwhile.
        /// </summary>
        private void OpenChannel()
        {
            int tries = 0;     
            try {
                System.ServiceModel.ChannelFactory<IServerAccessChn> factory = null; ;
                EndpointAddress endpoint = null;

                factory = new System.ServiceModel.ChannelFactory<IServerAccessChn>(new NetNamedPipeBinding());
                endpoint = new EndpointAddress("net.pipe://localhost/DAServerAccess");
                Stopwatch sw = new Stopwatch();
                int timeout = 20000;
                sw.Start();
                while (true)
                {
                    try {
                        if (sw.ElapsedMilliseconds > timeout) {
                            _opc_server_access = null;
                            break;
                        }

                        tries++;
                        Thread.Sleep(new TimeSpan(0, 0, 0, 0, 100));
                        // Giving up here keeps the old channel, so the next cycle's call fails and
                        // tries again, but the failure is reported, not a connection.
                        if (tries > 100) {
                            error = true;
                            Traza(string.Format("OpenChannel error after '{0}' tries.", tries), LogType.ERROR);
                            return;
                        }
                        var channel = factory.CreateChannel(endpoint);
                        if (channel.IsRunning()) {
                            _opc_server_access = channel;
                            break;
                        }
                    } catch (Exception ex) {
                        error = true;
                        Traza(string.Format("OpenChannel error '{0}'.", ex.Message), LogType.EXCEPTION);
                    }
                }

                // A newly found channel is first sent an empty item set before the connection is
                // reported.
                if (_opc_server_access != null) {
                    var ii = new OpcServerItemDefs();
                    _opc_server_access.SetItemValues(ii);
                }

            } catch (Exception ex) {
                error = true;
                Traza(ex);
            }

            // The outcome depends only on whether a channel is held: error is cleared when one is,
            // even if an earlier step in this method set it.
            if (_opc_server_access == null) {
                error = true;
                Traza(string.Format("OpenChannel error after '{0}' tries.", tries), LogType.ERROR);
            } else {
                Traza("Connected to OPC DA server.", LogType.INFORMATION);
                error = false;
            }
        }

        /// <summary>
        /// Same polling as OpenChannel, but the factory uses the "DAServerAccess" endpoint from
        /// configuration and is built outside any try, so a missing configuration entry throws to
        /// the caller. Reaching the try limit breaks out instead of returning, so the final check
        /// then reports on whatever channel is held, and no empty item set is sent.
        /// </summary>
        private void OpenChannel2()
        {
            System.ServiceModel.ChannelFactory<IServerAccessChn> factory = new System.ServiceModel.ChannelFactory<IServerAccessChn>("DAServerAccess");
            Stopwatch sw = new Stopwatch();
            int timeout = 20000;
            sw.Start();
            int tries = 0;
            while (true)
            {
                try {
                    if (sw.ElapsedMilliseconds > timeout) {
                        _opc_server_access = null;
                        break;
                    }

                    tries++;
                    Thread.Sleep(new TimeSpan(0, 0, 0, 0, 100));
                    if (tries > 100) {
                        break;
                    }

                    var channel = factory.CreateChannel();
                    if (channel.IsRunning()) {
                        _opc_server_access = channel;
                        break;
                    }
                } catch (Exception ex) {
                    error = true;
                    Traza(string.Format("OpenChannel error '{0}'.", ex.Message), LogType.EXCEPTION);
                }
            }

            if (_opc_server_access == null) {
                error = true;
                Traza(string.Format("OpenChannel error after '{0}' tries.", tries), LogType.ERROR);
            } else {
                Traza("Connected to OPC DA server.", LogType.INFORMATION);
                error = false;
            }
        }

        /// <summary>
        /// Tests only that a proxy is held, not that the server still answers.
        /// </summary>
        private bool IsChannelReady()
        {
            return (_opc_server_access != null);
        }

        /// <summary>
        /// Set OPC item values for first population.
        /// </summary>
        public void SetItems()
        {
            // Sends each block as one SetItemValues call, so no call carries more than 100 items.
            // Access is the variable's status as a short but never below 1, Handle is the key's
            // string hash and Quality is fixed at 192. An exception stops the remaining blocks and
            // is only logged, without setting error.
            try {
                if (!IsChannelReady()) {
                    Traza("Pair connection not opened for population tags.", LogType.WARNING);
                    return;
                }

                foreach (var block in _variableBlocks) {
                    var def = new OpcServerItemDefs();
                    foreach (var item in block) {
                        short access = 1;
                        if ((short)item.Value.Status > access) {
                            access = (short)item.Value.Status;
                        }

                        def.Add(new OpcServerItemDef {
                            ID = item.Key,
                            Handle = item.Key.GetHashCode(),
                            Access = access,
                            Quality = (short)192,
                            Value = item.Value.Value
                        });
                    }
                    _opc_server_access.SetItemValues(def);
                }
            } catch (Exception ex) {
                Traza(string.Format("SetItems error. '{0}'.", ex.Message), LogType.ERROR);
            }
        }

        /// <summary>
        /// Prefixes every HysysVar with Help.suffix when it is set, so suffix "U1." turns "FIC101"
        /// into "U1.FIC101". It must run before the blocks are keyed, and running it twice would
        /// add the prefix twice.
        /// </summary>
        private void CheckSuffix() {
            if (Help.suffix == null)
                return;
            
            foreach (var w in this.Variables) {
                w.HysysVar = string.Format("{0}{1}", Help.suffix, w.HysysVar);
            }
        }

        /// <summary>
        /// Populate variables.
        /// </summary>
        internal override void LoadVariables(Project project)
        {
            // Order matters: the suffix is applied before keys are taken from HysysVar, and the
            // channel is opened only after the blocks exist, because SetItems sends them right
            // away. A failure anywhere, such as two variables in one block whose trimmed HysysVar
            // match (Dictionary.Add throws), sets error and skips opening the channel.
            try {
                Variables = new VariablesOpc(project.Tags, _Project.OriginalZipPath);
                CheckSuffix();

                // All variables read/writable and blocked in size for avoid exceptions excesive size.
                foreach (Variable var in Variables) {
                    var.Status = VariableStatus.ReadWrite;
                    var.Value = var.DefaultValue;
                }

                _variableBlocks = new List<Dictionary<string, Variable>>();
                Dictionary<string, Variable> container = null;

                foreach (Variable var in Variables) {
                    // Checked before each add, so a block is replaced once it holds 100: 250
                    // variables give blocks of 100, 100 and 50. Keys only have to be unique within
                    // a block.
                    if ((container == null) || (container.Count > 99)) {
                        container = new Dictionary<string, Variable>();
                        _variableBlocks.Add(container);
                    }

                    string name = var.HysysVar.Trim();
                    container.Add(name, var);
                }

                Traza(string.Format("{0} variables loaded.", Variables.Count), LogType.EXECUTION);

                OpenChannel();
                SetItems();
            } catch(Exception ex) {
                this.error = true;
                Traza(string.Format("LoadVariables error. '{0}'.", ex.Message), LogType.ERROR);
            }
        }

        internal override void CheckVariables(Project project)
        {
        }

        internal virtual void LoadVariables_InjectExtraVariables(Project project)
        {
        }

        public override void StopIntegrator()
        {
			// When manager is set no local loop was started, so there is nothing to cancel here.
			// Cancelling is only seen at the top of the next cycle, so a running ReadWrite and its
			// sleep finish first.
			if (!manager) {
                if (ts != null) {
                    ts.Cancel();
                }
            }

            base.StopIntegrator();
        }

        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
        }

        public override bool IsIntegratorRunning
        {
            get { return _integratorRunning; }
        }

        public override void StartIntegrator()
        {
			base.StartIntegrator();
            // The running flag is set even when manager is set and no loop is started here.
            _integratorRunning = true;
			if (manager) {
				return;
			}

			ts = new CancellationTokenSource();
			ct = ts.Token;

			// The token is passed to StartNew, so a cancel before the task begins keeps it from
			// running; afterwards it is only checked once per cycle.
			taskIntegrator = Task.Factory.StartNew(() => {
                Stopwatch sw = new Stopwatch();

                // ThreadReadDelay must be positive, since it divides the elapsed time below; each
                // phase may take up to twice the cycle.
                int timeout = 2 * ConfigurationData.CurrentConfiguration.ThreadReadDelay;
                int tcycle = ConfigurationData.CurrentConfiguration.ThreadReadDelay;

                Traza(string.Format("StartIntegrator tciclo: {0}ms. timeout: {1}ms.", tcycle, timeout), LogType.INFORMATION);
                try {
                    while(true) {
                        if (ct.IsCancellationRequested) {
                            Traza("Integrator stopped/cancelled.", LogType.INFORMATION);
                            break;
                        }

                        sw.Restart();
                        ReadWrite(tcycle, timeout);

                        sw.Stop();
                        int elapsed = (int) sw.ElapsedMilliseconds;
                        Traza(string.Format("t.total opc {0}ms.", elapsed), LogType.EXECUTION);

                        // The threshold equals the per-phase timeout, but the total counts all
                        // phases together, so three phases each within their limit can still
                        // trigger it.
                        if (elapsed > tcycle * 2) {
                            Traza(string.Format("t.total ({0}ms) > Timeout (2 x t.read) ({1}ms).", elapsed, tcycle * 2), LogType.WARNING);
                        }

                        // Sleeps to the next multiple of the cycle, so cycles stay on a fixed
                        // grid. With tcycle 500: elapsed 120 waits 380; elapsed 1300 waits 200, so
                        // the next cycle starts at 1500 and the missed slots are skipped.
                        int next = ((elapsed / tcycle) + 1) * tcycle - elapsed;
                        Traza(string.Format("Wait next read {0}ms.", next), LogType.EXECUTION);
                        Thread.Sleep(next);
                    }
                } catch (AggregateException ex) {
                    foreach (var v in ex.InnerExceptions) {
                        Traza(ex.Message + " " + v.Message, LogType.EXECUTION);
                    }
                }
            }, ct);
        }

        /// <summary>
        /// Runs read, write and alarm phases in that order, each on its own task with its own
        /// cancellation source, all sharing readerArgs. Reading first lets values that clients
        /// wrote on the server reach the variables before Writer sends every value back, so the
        /// write does not overwrite them.
        /// </summary>
        private void ReadWrite(int tciclo, int timeout)
        {
            // READ
            var cancelRead = new CancellationTokenSource();
            var tokenRead = cancelRead.Token;
            JobPool.JobArguments readerArgs = new JobPool.JobArguments();

            Task taskReader = Task.Factory.StartNew(() => {
                Reader(readerArgs, tokenRead);
            }, tokenRead);

            // Each phase may take up to timeout (2 × ThreadReadDelay). When one overruns, the
            // later phases of this cycle are skipped. An overrunning read is waited for, since the
            // values it fetched are gone from the server.
            if (!taskReader.Wait(timeout)) {
                // Reader does not check the token itself, so after cancelling, WaitAny blocks
                // until the read ends on its own.
                cancelRead.Cancel();
                Task.WaitAny(taskReader);
                Traza("t.READ > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }

            // WRITE
            var cancelWrite = new CancellationTokenSource();
            var tokenWrite = cancelWrite.Token;

            // This task gets no token in StartNew; Writer polls the token itself between items, so
            // a cancel stops it at the next item and blocks already sent stay sent.
            Task taskWrite = Task.Factory.StartNew(() => {
                Writer(readerArgs, tokenWrite);
            });

            // Unlike the read, an overrunning write is not waited for; it ends at its next token
            // check, or later if it is inside a call.
            if (!taskWrite.Wait(timeout)) {
                cancelWrite.Cancel();
                Traza("t.WRITE > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                return;
            }

            // ALARM
            if (Alarms.Any()) {
                var cancelAlarm = new CancellationTokenSource();
                var tokenAlarm = cancelAlarm.Token;

                Task taskAlarm = Task.Factory.StartNew(() => {
                    AlarmChecker(readerArgs, tokenAlarm);
                });

                if (!taskAlarm.Wait(timeout)) {
                    cancelAlarm.Cancel();
                    Traza("t.ALARM > timeout. ReadWrite cycle aborted.", LogType.WARNING);
                    return;
                }
            }
        }

        /// <summary>
        /// Two steps: pending local values are applied first, then every variable's value is resent
        /// block by block, so the server receives the full set each cycle, not just changes.
        /// </summary>
        public override void Writer(JobPool.JobArguments e, CancellationToken ct)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // Update write values if there is any everyt time write cycle hapen
                foreach (var v in Variables) {
                    if (v.Value_ToSave != null) {
                        // A pending value that converts to -32768 is dropped, not applied.
                        // The value is rounded, so values such as -32768.4 are dropped too. A
                        // non-numeric pending value is not the drop marker and is applied.
                        bool drop;
                        try {
                            drop = Math.Round(Convert.ToDouble(v.Value_ToSave)) == -32768;
                        } catch (Exception) {
                            drop = false;
                        }
                        if (drop) {
                            v.Value_ToSave = null;
                        } else {
                            // Only applied pending values get a new UTC timestamp; values taken
                            // from the server in Reader keep their old one.
                            v.Value = v.Value_ToSave;
                            v.Timestamp = DateTime.UtcNow;
                            v.Value_ToSave = null;
                        }
                    }
                }

                if (IsChannelReady())
                {
                    // A cancel mid-block discards that block's unsent items and all later blocks.
                    foreach (var block in _variableBlocks) {
                        var def = new OpcServerItemDefs();
                        foreach (var item in block)
                        {
                            if (ct.IsCancellationRequested) {
                                Traza("Writer cancelled by timeout.", LogType.EXECUTION);
                                return;
                            }

                            short access = 1;
                            if ((short)item.Value.Status > access)
                            {
                                access = (short)item.Value.Status;
                            }

                            def.Add(new OpcServerItemDef
                            {
                                ID = item.Key,
                                Handle = item.Key.GetHashCode(),
                                Access = access,
                                Quality = (short)192,
                                Value = item.Value.Value
                            });
                        }

                        _opc_server_access.SetItemValues(def);
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                // The first two exception types derive from CommunicationException, so all three
                // catches reconnect alike; the derived ones must come before the base type.
                // Reconnecting runs inside this phase and can outlast its timeout.
                OpenChannel();
            }
            catch (CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (CommunicationException)
            {
                OpenChannel();
            }
            catch (Exception ex)
            {
                // Other errors set error and are logged; the pass ends and the next cycle tries
                // again.
                error = true;
                Traza(string.Format("Writer error. '{0}'.", ex.Message), LogType.ERROR);
            }
            finally
            {
                sw.Stop();
                Traza(string.Format("Writer took {0} ms.", sw.ElapsedMilliseconds), LogType.EXECUTION);
            }
        }

        /// <summary>
        /// Pulls the items clients have written on the server and applies each to the variable
        /// whose trimmed HysysVar equals its ID, compared ordinally and case-sensitively, searching
        /// the variable list linearly for every item.
        /// </summary>
        public override void Reader(JobPool.JobArguments e, CancellationToken token)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                if (IsChannelReady())
                {
                    var valuesToSave = _opc_server_access.GetItemValuesToSave();
                    if (valuesToSave != null)
                    {
                        foreach (var value in valuesToSave)
                        {
                            double? dValue = null;

                            if (value.Value_ToSave != null)
                            {
                                if (value.Value_ToSave is double || value.Value_ToSave is double?)
                                {
                                    dValue = (double?)value.Value_ToSave;
                                }
                                else
                                {
                                    try {
                                        dValue = Convert.ToDouble(value.Value_ToSave);
                                    } catch (Exception) {
                                        Traza(string.Format("Writer couldn't convert '{0}' to double. Value ignored.", value.Value_ToSave), LogType.WARNING);
                                    }
                                }
                            }

                            if(dValue.HasValue)
                            {
                                Variable var = null;

                                foreach (Variable i in Variables)
                                {
                                    if (string.Equals(i.HysysVar.Trim(), value.ID))
                                    {
                                        var = i;
                                        break;
                                    }
                                }

                                if (var != null)
                                {
                                    // A local pending value wins over the server's: it is applied
                                    // and cleared, and the value written on the server is dropped.
                                    // Writer's first loop then finds nothing pending for that
                                    // variable.
                                    if (var.Value_ToSave == null)
                                    {
                                        var.Value = dValue.Value;
                                    }
                                    else
                                    {
                                        var.Value = var.Value_ToSave;
                                        var.Value_ToSave = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                OpenChannel();
            }
            catch (CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (CommunicationException)
            {
                OpenChannel();
            }
            catch (Exception ex)
            {
                // Unlike Writer, a failure here is only logged and does not set error.
                Traza(string.Format("Reader error. '{0}'.", ex.Message), LogType.ERROR);
            }
            finally
            {
                sw.Stop();
                Traza(string.Format("Reader took {0} ms.", sw.ElapsedMilliseconds), LogType.EXECUTION);
            }
        }

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            // Writes one XML file per call after the base snapshot, listing every variable's Name
            // and Value. Name "snap1" on a connection named "OPC1" gives "snap1@@OPC1.opc" in
            // folder_path, and File.Create replaces an existing file. Errors are not caught here
            // and reach the caller, so true is returned only on success.
            base.SaveSnapshot(folder_path, name, snapshotID);
            var list = new List<SnapshotData>();

            foreach (Variable var in this.Variables)
            {
                SnapshotData sd = new SnapshotData();
                sd.Name = var.Name;
                sd.Value = var.Value;

                list.Add(sd);
            }

            string rPath = Path.Combine(folder_path, string.Format("{0}@@{1}.opc", name, this.Name));

            XmlSerializer XmlSer = new XmlSerializer(typeof(List<SnapshotData>));
            using (FileStream FileStr = File.Create(rPath))
            {
                XmlSer.Serialize(FileStr, list);
            }

            return true;
        }

        public override void LoadSnapshot(string path)
        {
            try
            {
                // The base helper resolves the given path, with the "opc" extension, to the file
                // read below; if that file does not exist, it is logged and nothing changes.
                path = LoadSnapshot_FindRightFile(path, "opc");

                if (!File.Exists(path))
                {
                    Traza("LoadSnapshot - file doesn't exist.", LogType.ERROR);
                    return;
                }

                using (StreamReader reader = new StreamReader(path))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(List<SnapshotData>));
                    List<SnapshotData> list = (List<SnapshotData>)ser.Deserialize(reader);


                    // Entries are matched by Name and the first match wins; variables absent from
                    // the file keep their value and entries without a variable are ignored. Values
                    // go straight into Value, so the next Writer pass sends them to the server.
                    foreach (var sd in list)
                    {
                        var target = this.Variables.Where(x => x.Name == sd.Name).FirstOrDefault();
                        if (target != null)
                        {
                            target.Value = sd.Value;
                        }
                    }
                }

                Traza(string.Format("Snapshot {0} Loaded.", path), LogType.INFORMATION);
            }
            catch (Exception ex)
            {
                // Errors here go to Injection.WriteLine rather than the trace log, and variables
                // set before a failure keep their new values.
                Injection.WriteLine(ex);
            }
        }

		public override void ExecuteNextStep()
		{
			throw new NotImplementedException("Standard OPC server does not support execution step by step");
		}


        /// <summary>
        /// Public with settable properties so XmlSerializer can write and read it; Value is typed
        /// object.
        /// </summary>
        public class SnapshotData
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }

        public override void Dispose()
        {
            // The loop is stopped before the base is disposed, and the channel reference is
            // dropped last so IsChannelReady returns false afterwards.
            if (_integratorRunning) {
                StopIntegrator();
            }

            base.Dispose();
            if (_fake_opc_connection != null)
            {
                _fake_opc_connection.Disconnect();
                _fake_opc_connection = null;
            }

            _opc_server_access = null;
        }

        public bool IsOPCServerRunning()
        {
            // True if any DANSrvNet4 process exists, whereas StartServerProcess treats only
            // exactly one as a usable server.
            Process[] appo = Process.GetProcessesByName("DANSrvNet4");

            if (appo.Length != 0)
            { return true; }
            else
            { return false; }
        }
		/// <summary>
		/// Source and token for the integrator loop, replaced on each StartIntegrator call;
		/// StopIntegrator cancels through ts.
		/// </summary>
		CancellationTokenSource ts;
		CancellationToken ct;
		Task taskIntegrator;

		/// <summary>
		/// Server name taken from the project globals in EstablishCommunication.
		/// </summary>
		string opcServerName;
	}


}
