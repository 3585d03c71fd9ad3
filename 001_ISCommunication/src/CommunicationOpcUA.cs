/*
 * Connects to an OPC UA server through the EasyUA client, maps project tags to server nodes and
 * runs a background cycle that reads, writes and checks alarms. EstablishCommunication must run
 * first because it creates the session that LoadVariables, Reader and Writer all use.
 * LoadVariables gives each variable its node ID and status, and Reader and Writer act only on
 * variables that have the needed status and no error. StartIntegrator starts a task that calls
 * ReadWrite once per configured cycle until StopIntegrator or Dispose cancels it. In simulate
 * mode, variables are marked ReadWrite and no values are read or written.
 */
using System;
using System.IO;
using System.Linq;
using IS.Core;
using IS.Helper;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using AspenTech.AspenOperatorTraining.Localization;
using Advosol.EasyUA;

namespace IS.Communication
{
	public class CommunicationOpcUA:CommunicationBase
	{
        Advosol.EasyUA.UaClient uaApp;
        Advosol.EasyUA.Session session;
        Advosol.EasyUA.Browser browser;

        private readonly string userName = "<opcua-user>";
        private readonly string passString = "<opcua-password>";

        public CommunicationOpcUA(Project project, bool connect= true)
            : base(project,connect)
        {
        }
        internal override void SetModuleName()
        {
            // The name is built from the project archive's file name without its extension, so
            // "plant.zip" gives "[OPCUA-plant]".
            module_name = string.Format("[{0}-{1}]", "OPCUA", Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }
        internal override void CheckArguments(Project project)
        {
            // The base checks run first, then a server address is required because
            // EstablishCommunication connects to it.
            base.CheckArguments(project);
            if (string.IsNullOrEmpty(project.Globals.OPCUAServerAddress))
            {
                throw new ArgumentException(AOTResource.MESSAGE_COMMUNICATION_ARGUMENT_OPCSERVERNAME);
            }
        }

        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                Traza(@"trying to establish opc ua communication ....", LogType.INFO);

                string serverUrl = project.Globals.OPCUAServerAddress;

                try
                {
                    // The auto-create file name must be set before the client is constructed.
                    Advosol.EasyUA.UaClient.UaAppConfigFileAutoCreate = "EasyUA Sample";
              
                    uaApp = new Advosol.EasyUA.UaClient(this);
                    uaApp.LoadConfiguration();
			        uaApp.CertificateDomainMustMatch = false;
                }
                catch (Exception)
                {
                    // A configuration failure is only logged; if the client was not created,
                    // CreateSession below throws and is caught, so the method returns false.
                    Traza("Load UA configuration file failed.", LogType.EXCEPTION);  
                }

               

                try
                {
            
                    Opc.Ua.UserIdentity user = new Opc.Ua.UserIdentity(userName, passString);
                    user = null;  //anonymous

                    session = uaApp.CreateSession(serverUrl, false, "session1");
                    session.ReconnectPeriod = 10000; //sampling period in ms for OPC UA Client to query server status
                    session.SessionTimeout = 60000;  //in ms
                    // Both handlers are attached before Connect, so status changes and certificate
                    // prompts during the connection itself are handled.
                    session.StatusChange += onSessionStatusChange;
                    session.NotifyUntrustedCertificate += onSessionNotifyUntrustedCertificate;
                    session.NamespaceIndexManagement = true;

                    session.Connect(user);
                  
                }
                catch (Exception e)
                {
                    Traza("Create session failed." + e.Message, LogType.EXCEPTION);
                    return false;
                }         

                // This point is reached only when Connect returned without throwing; any failure
                // above has already returned false.
                string msg = string.Format("Connected to OPC server '{0}'.", serverUrl);

                Logs.CurrentLog.ApplicationStatus.UpdateStatus(msg);
                Traza(msg, LogType.INFO);
          
                return true;
            }
            catch (Exception exc)
            {
                Traza(exc);
                return false;
            }
        }

        void onSessionStatusChange(Session session, StatusCheckEventArgs e)
        {
            // Exceptions are caught and logged so that a failure while formatting the trace never
            // leaves the library's event handler.
            try
            {
            
                // When a status is present, the timestamp and localized status text are also
                // traced; otherwise only the state is logged.
                if (e.Status != null)
                {
                    string str = e.CurrentState.ToString();

                    Traza(str, LogType.INFO);
                    Traza(e.CurrentTime.ToString() + "  " + e.Status.LocalizedText.Text, LogType.INFO);
                }
                else
                {
                    string str = e.CurrentState.ToString();
                    Traza(str, LogType.INFO);

                }
            }
            catch (Exception e1)
            {
                Traza("Status Change  " + e1.Message, LogType.EXCEPTION);
            }
        }

        int onSessionNotifyUntrustedCertificate(string subjectName)
        {
            //0:notify user the untrusted cert occured  
            //1:accept it and save
            //2:reject it and save
            //3:client do not accept untrustd cert ,just save it.   
            return 1;
        }

	
        internal override void LoadVariables(Project project)
        {
            // The tag list is wrapped into OPC UA variables, and the subclass hook can add more
            // before the item names are read.
            this.Variables = new VariablesOpcUA(project.Tags, _Project.OriginalZipPath);
            LoadVariables_InjectExtraVariables(project);



            var OPCItemNames = ((Variables as VariablesOpcUA).OPCItemNames);
            // In simulate mode every variable becomes ReadWrite and the method returns before the
            // server is contacted, so no node IDs are set.
            if (project.Globals.Simulate)
            {
                foreach (var v in this.Variables)
                {
                    v.Status = VariableStatus.ReadWrite;
                }
                return;
            }

            if (OPCItemNames == null || OPCItemNames.Length == 0)
            {
                throw new Exception(AOTResource.MESSAGE_COMMUNICATION_OPC_ADD_GROUP_ITEMS_FAIL);
            }

            string msgLoadingValues = "Waiting for tags to become available...";
            Logs.CurrentLog.ApplicationStatus.UpdateStatus(msgLoadingValues);
            Logs.CurrentLog.AddNew(msgLoadingValues, LogType.DEBUG);
            bool serverReady = false;
            // The server is polled up to 20 times with 2-second pauses, which waits about 40
            // seconds at most; with IsServerReady as shown, the first check succeeds.
            for (int i = 0; i < 20; i++)
            {
                if (IsServerReady())
                {
                    serverReady = true;
                    break;
                }
                System.Threading.Thread.Sleep(2000);
            }

            if (!serverReady)
            {
                throw new Exception(AOTResource.MESSAGE_COMMUNICATION_OPC_ADD_GROUP_ITEMS_FAIL);
            }

            msgLoadingValues = AOTResource.MESSAGE_COMMUNICATION_OPC_LOADING_VALUES;
            Logs.CurrentLog.ApplicationStatus.UpdateStatus(msgLoadingValues);
            Traza(msgLoadingValues, LogType.TRACE);

            if (project.Globals.SimulationTimeTag.HasValue)
            {
                // The result stays null when no variable has the configured ID.
                SimulationTimeVariable = this.Variables.FirstOrDefault(v => v.ID == project.Globals.SimulationTimeTag.Value);
            }

            // The browser is created once and reused on later calls to LoadVariables.
            if (browser == null)
            {
                browser = session.CreateBrowser();
            }
            Opc.Ua.ReferenceDescription rootNode;

            // The root's children are scanned and the last one whose display name is not "Server"
            // is kept, so with children "Server" and "Plant", "Plant" is chosen.
            var references = browser.Browse(browser.ServerRootNode, Opc.Ua.NodeClass.Object | Opc.Ua.NodeClass.Variable | Opc.Ua.NodeClass.Method);
            rootNode = null;
            foreach (Opc.Ua.ReferenceDescription r in references)
            {
                if (r.DisplayName.ToString() != "Server")
                {
                    rootNode = r;
                }
            }
            // With no such node, the method returns without resolving any node IDs, and the
            // variables keep the status they were created with.
            if (rootNode == null)
            {
                return;
            }
            // Every tag is looked up in this single namespace.
            var nameSpaceIndex = rootNode.NodeId.NamespaceIndex;

            if (OPCItemNames.Length != 0)
            {
                for (int i = 0; i < OPCItemNames.Length; i++)
                {
                    string varName = OPCItemNames[i];
                    // Each item name must match a loaded VariableOpcUA; a missing or differently
                    // typed variable stops loading with an exception.
                    var v = this.Variables.GetVariable(varName) as VariableOpcUA;
                    if (v == null)
                    {
                        throw new Exception("An unknown error has occurred.");
                    }

                    // For namespace 2 and item "FIC101.PV" this yields the string node ID
                    // "ns=2;s=FIC101.PV".
                    var uaObjectID = string.Format("ns={0};s={1}", nameSpaceIndex, varName);
                    Opc.Ua.Node node = session.ReadNode(uaObjectID);
                    if (node != null)
                    {
                        v.OPCUA_NodeId = node.NodeId;
                        v.Status = VariableStatus.ReadWrite;
                    }
                    else
                    {
                        // Variables whose node cannot be read are flagged as errors, and Reader
                        // and Writer skip them from then on.
                        v.HasError = true;
                        Traza(System.String.Format(AOTResource.MESSAGE_COMMUNICATION_VARIABLE_NOT_FOUND, v.Name), LogType.ERROR);
                    }
                }

            }

        }
        internal override void CheckVariables(Project project)
        {
            //nothing to do in this method for OpcUA.            
        }

        private bool IsServerReady()
        {
            return true;
        }
        internal virtual void LoadVariables_InjectExtraVariables(Project project)
        {
        }
        public override void StopIntegrator()
        {
            // The running flag is cleared even when manager is set, but the task is cancelled only
            // otherwise.
            _integratorRunning = false;
            if (!manager)
            {
                // The loop checks the token only at the top of each pass, so a running cycle and
                // its wait finish before the task ends.
                if (ts != null) ts.Cancel();
                base.StopIntegrator();
            }
        }
        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
        }
        public override bool IsIntegratorRunning
        {
            get
            {
                return _integratorRunning;
            }
        }

        private CancellationTokenSource ts;
        private CancellationToken ct;
        private Task taskIntegrator;
        public override void StartIntegrator()
        {
            // The flag is set before the manager check, so IsIntegratorRunning is true even when
            // no task is started.
            _integratorRunning = true;
            if (manager) return;

            base.StartIntegrator();

            ts = new CancellationTokenSource();
            ct = ts.Token;

            taskIntegrator = Task.Factory.StartNew(() =>
            {
                System.Diagnostics.Stopwatch sw = new Stopwatch();
                int tcycle = ConfigurationData.CurrentConfiguration.ThreadReadDelay;
                // Each phase of a cycle may take up to twice the read delay before it is
                // abandoned.
                int timeout = 2 * tcycle;
                Traza(string.Format("StartIntegrator tciclo: {0}ms. timeout: {1}ms.", tcycle, timeout), LogType.INFO);

                try
                {
                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            Traza("Integrator stopped/cancelled.", LogType.INFO);
                            break;
                        }
                        sw.Restart();
                        ReadWrite(tcycle, timeout);
                        sw.Stop();
                        var ms = (int)sw.ElapsedMilliseconds;
                        Traza(string.Format("t.total opc {0}ms.", ms), LogType.DEBUG);
                        if (ms > tcycle * 2)
                        {
                            Traza(string.Format("t.total ({0}ms) > Timeout (2 x t.read) ({1}ms).", ms, tcycle * 2), LogType.ERROR);
                        }

                        // Calculamos cuanto falta para el siguiente ciclo y dormimos ese tiempo.
                        var delayMs = ((ms / tcycle + 1) * tcycle) - ms;
                        Traza(string.Format("Wait next read {0}ms.", delayMs), LogType.DEBUG);
                        Thread.Sleep(delayMs);
                    }
                }
                catch (AggregateException ae)
                {
                    foreach (var e in ae.InnerExceptions)
                        Traza(ae.Message + " " + e.Message, LogType.DEBUG);
                }
            }, ct
               );

        }
        private void ReadWrite(int tciclo, int timeout)
        {
            // Each phase gets its own token, which the phase checks between variables, so after a
            // timeout it stops at the next variable rather than mid-call.
            CancellationTokenSource cts1 = new CancellationTokenSource();
            CancellationToken tokenRead = cts1.Token;

            // The same arguments object is passed to all three phases of the cycle.
            JobPool.JobArguments args = new JobPool.JobArguments();

            // Read, write and alarm check run one after another; a phase that exceeds the timeout
            // is cancelled and the later phases of this cycle are skipped.
            if (!Task.Factory.StartNew(() => Reader(args, tokenRead), tokenRead, TaskCreationOptions.None, TaskScheduler.Default).Wait(timeout))
            {
                cts1.Cancel();
                Traza("t.READ > timeout. ReadWrite cycle aborted.", LogType.ERROR);
                return;
            }
            CancellationTokenSource cts2 = new CancellationTokenSource();
            CancellationToken tokenWR = cts2.Token;
            if (!Task.Factory.StartNew(() => Writer(args, tokenWR), tokenWR, TaskCreationOptions.None, TaskScheduler.Default).Wait(timeout))
            {
                cts2.Cancel();
                Traza("t.WRITE > timeout. ReadWrite cycle aborted.", LogType.ERROR);
                return;
            }
            CancellationTokenSource cts3 = new CancellationTokenSource();
            CancellationToken tokenAlarm = cts3.Token;
            // The alarm phase runs only when alarms exist.
            if (this.Alarms.Any() && !Task.Factory.StartNew(() => AlarmChecker(args, tokenAlarm), tokenAlarm, TaskCreationOptions.None, TaskScheduler.Default).Wait(timeout))
            {
                cts3.Cancel();
                Traza("t.ALARM > timeout. ReadWrite cycle aborted.", LogType.ERROR);
                return;
            }

        }

        public override void Reader(JobPool.JobArguments e, CancellationToken token)
        {
            int totalVars = 0;
            int totalErrors = 0;

            // In simulate mode nothing is read, since no node IDs were resolved.
            if (_Project.Globals.Simulate) return;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                foreach (VariableOpcUA v in this.Variables)
                {
                    // Constants and variables flagged during loading are neither counted nor read.
                    if (!v.IsConstant && !v.HasError)
                    {
                        totalVars++;
                        if (token.IsCancellationRequested)
                        {
                            Traza("Reader cancelled by timeout.", LogType.DEBUG);
                            return;
                        }
                        if (v.Status == VariableStatus.ReadWrite || v.Status == VariableStatus.Read)
                        {
                            try
                            {
                                var m = session.ReadValue(v.OPCUA_NodeId);
                               
                                object newValue = null;         // Empty value implies that no actual value was read (but no issue)                                
                                // The raw value is converted to the variable's expected double,
                                // bool or string type; any other type is logged and stored
                                // unconverted.
                                if (v.ExpectedType == typeof(double))
                                {
                                    newValue = Injection.ConvertTo<double>(m.Value, v.HysysVar);
                                }
                                else if (v.ExpectedType == typeof(bool))
                                {
                                    newValue = Injection.ConvertTo<bool>(m.Value, v.HysysVar);
                                }
                                else if (v.ExpectedType == typeof(string))
                                {
                                    newValue = Injection.ConvertTo<string>(m.Value, v.HysysVar);
                                }
                                else
                                {
                                    Traza(string.Format("Variable '{0}' does not have any known expected type '{1}' ({2})",
                                                        v.HysysVar, m.Value, m.Value == null ? "" : m.Value.GetType().Name), LogType.INFO);
                                    newValue = m.Value;
                                }
                                // A value is stored, with its timestamp, only when it is non-null
                                // and differs from the current one, so unchanged reads leave
                                // Timestamp as it was.
                                if (newValue != null && !Injection.IsEquivalentTo((object)v.Value, (object)newValue, v.ExpectedType))
                                {
                                    Stopwatch swInject = Stopwatch.StartNew();
                                    v.Value = newValue;
                                    v._lastReadValue = newValue;
                                    v.Timestamp = DateTime.UtcNow;
                                    totalErrors++;
                                    swInject.Stop();
                                }
                                // A successful read clears any earlier error text, even when the
                                // value did not change.
                                v.StatusError = null;
                            }
                            catch (Exception exc)
                            {
                                // On failure the previous value is kept and only the error text
                                // and a log entry record the problem.
                                v.StatusError = string.Format(AOTResource.MESSAGE_COMMUNICATION_OPC_READER_VARIABLE_FAILED_SHORT, exc.Message);
                                Traza(string.Format(AOTResource.MESSAGE_COMMUNICATION_OPC_READER_VARIABLE_FAILED, exc.Message, v.Name), LogType.ERROR);
                            }
                        }
                    }
                }
            }
            finally
            {
                sw.Stop();

                Traza(string.Format("Reader took {0} ms.", sw.ElapsedMilliseconds), LogType.DEBUG);

            }
        }
        public override void Writer(JobPool.JobArguments e, CancellationToken ct)
        {
            if (_Project.Globals.Simulate) return;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                foreach (VariableOpcUA v in this.Variables)
                {
                    // Unlike Reader, constants are not excluded here; any variable with a pending
                    // value and a writable status is written.
                    if (!v.HasError)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            Traza("Writer cancelled by timeout.", LogType.DEBUG);
                            return;
                        }
                        if ((v.Status == VariableStatus.ReadWrite || v.Status == VariableStatus.Write) && v.Value_ToSave != null)
                        {
                            try
                            {
                                // The node is read again for every write so that MakeWriteValue
                                // can build the write value from the node's definition.
                                var node = session.ReadNode(v.OPCUA_NodeId);
                                var valueN = session.MakeWriteValue((Opc.Ua.VariableNode)node, v.Value_ToSave);
                                session.WriteAttribute(valueN);
                                // The pending value is cleared only after a successful write, so a
                                // failed write is tried again in the next cycle.
                                v.Value_ToSave = null;
                            }
                            catch (Exception exc)
                            {
                                v.StatusError = exc.Message;
                                Traza(exc);
                            }

                        }
                    }
                }
            }
            finally
            {
                sw.Stop();
                Traza(string.Format("Writer took {0} ms.", sw.ElapsedMilliseconds), LogType.DEBUG);

            }
        }

        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            return base.SaveSnapshot(folder_path, name, snapshotID);
        }
        public override void LoadSnapshot(string path)
        {
        }

     

        public override void ExecuteNextStep()
        {
            throw new NotImplementedException("Standard OPC server does not support execution step by step");
        }
        public override void Dispose()
        {
            // The integrator is stopped before the session is closed so the loop does not run
            // against a closed session.
            if (_integratorRunning)
            {
                StopIntegrator();
            }

            base.Dispose();
            try
            {
                // Errors while closing or disposing the session are ignored so that Dispose always
                // completes.
                if (session!=null)
                {
                    session.Close();
                    session.Dispose();
                }
            }
            catch { }
        }
    }
}
