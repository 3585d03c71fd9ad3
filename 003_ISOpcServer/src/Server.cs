/*
 * Copies a communication's variables into an OPC DA service reached over a WCF channel, and copies
 * values written by OPC clients back into those variables. The constructor groups the variables
 * into blocks keyed by tag name. StartDAService makes sure one service process runs, opens the
 * channel and starts the Reader and Writer background jobs one second later on a pool thread.
 * Reader pushes each block through SetItemValues; Writer pulls GetItemValuesToSave and stores
 * matching values in Value_ToSave. Both reopen the channel on WCF failures, and _stopThreads, set
 * by Dispose, stops them.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Helper;
using IS.OpcServerShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace IS.OpcServer
{
    public class Server : Base
    {
        protected JobPool worker;
        /// <summary>
        /// Nonzero while a Reader pass is running; later passes check it and skip instead of
        /// overlapping.
        /// </summary>
        internal int _readerCount = 0;
        internal int _writerCount = 0;
        internal int _synchroniserCount = 0;
        /// <summary>
        /// Volatile so that background passes see the flag set by Dispose on another thread.
        /// </summary>
        internal volatile bool _stopThreads = false;
        readonly string _dansrv_path;
        readonly string _prgidServer;
        readonly string _prgidCurrServer;
        readonly string _nameServer;
        readonly string _nameCurrServer;
        readonly bool TagsbyVarName;
        IServerAccessChn _opc_server_access = null;
        OPCDA.NET.OpcServer _fake_opc_connection = null;
        readonly IS.Communication.ICommunication _communication = null;
        /// <summary>
        /// Blocks of at most 100 variables, keyed by the trimmed tag; Reader sends one message per
        /// block.
        /// </summary>
        readonly List<Dictionary<string, IS.Communication.Variable>> _variableBlocks;
        public Server(string dansrv_path, IS.Communication.ICommunication communication, string prgidServer, string prgidCurrServer, string nameServer, string nameCurrServer, bool ExportTagsByName)
        {
            this.TagsbyVarName = ExportTagsByName;
            _dansrv_path = dansrv_path;
            // The service executable must exist; a missing file throws before any other field is
            // set.
            if (!File.Exists(dansrv_path))
            {
                throw new FileNotFoundException(dansrv_path);
            }
            _communication = communication;
            if (_communication == null)
            {
                // A null communication is only logged; the object is then left without variable
                // blocks or program IDs.
                Logs.CurrentLog.AddNew("Communication cannot be null", LogType.ERROR);
                return;
            }
            _variableBlocks = new List<Dictionary<string, IS.Communication.Variable>>();
            Dictionary<string, IS.Communication.Variable> d = null;
            foreach (var item in _communication.Variables)
            {
                // A new block starts once the current one holds 100 entries, so 250 variables give
                // blocks of 100, 100 and 50.
                if (d == null || d.Count > 99)
                {
                    d = new Dictionary<string, IS.Communication.Variable>();
                    _variableBlocks.Add(d);
                }
                string variableName;
                // The tag is either the variable name or its HysysVar field; Writer must match
                // incoming IDs the same way.
                if (this.TagsbyVarName)
                    variableName = item.Name.Trim();
                else
                    variableName = item.HysysVar.Trim();
                // Two variables with the same trimmed tag in one block make Add throw and abort
                // construction; duplicates in different blocks are kept.
                d.Add(variableName, item);
            }
            _prgidServer = prgidServer;
            _prgidCurrServer = prgidCurrServer;
            _nameServer = nameServer;
            _nameCurrServer = nameCurrServer;
        }
        /// <summary>
        /// Makes sure exactly one service process is running. With none or several, every instance
        /// is killed and the Windows service is started again. Any failure here is logged, and
        /// the workers may never start.
        /// </summary>
        public void StartDAService()
        {
            try
            {
                var p = Process.GetProcessesByName("DANSrvNet4");
                // Zero processes or more than one both lead here: any existing ones are killed and
                // the service is started again.
                if (p.Length != 1)
                {
                    foreach (var item in p)
                    {
                        item.Kill();
                    }
                    WinServiceTools.StartService("Aspen.AOT.OPCDA.11", 0);
                }
                // The channel is opened at once, but the workers only start later in
                // FinishStartingServer.
                OpenChannel();
                ThreadPool.QueueUserWorkItem(FinishStartingServer);
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew(string.Format("OPC Server service could not be started. Message: '{0}'.", ex.Message), LogType.ERROR);
            }
        }
        private void FinishStartingServer(object state)
        {
            // Gives the service a second to come up; a Dispose during that wait stops the workers
            // from being created.
            Thread.Sleep(1000);
            if (this._stopThreads)
                return;
            InitWorkers();
        }
        private void OpenChannel()
        {
            if (this._stopThreads)
                return;
            // The string is a WCF endpoint configuration name, so address and binding come from
            // the application configuration.
            var channelFactory = new ChannelFactory<IServerAccessChn>("DAServerAccess");
            _opc_server_access = channelFactory.CreateChannel();
        }
        private bool IsChannelReady()
        {
            try
            {
                // A fresh factory and channel per check; any exception, such as an unreachable
                // service, counts as not ready.
                using (var channelFactory = new ChannelFactory<IServerAccessChn>("DAServerAccess"))
                {
                    return channelFactory.CreateChannel().IsRunning();
                }
            }
            catch (Exception) { return false; }
        }
        private void InitWorkers()
        {
            string name = this._communication.Name;
            // Reader and Writer run as two background jobs of one pool named after the
            // communication.
            worker = new JobPool(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS, name), 2);
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS_READER, name), 500, (e) => { Reader(e); });
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS_WRITER, name), 500, (e) => { Writer(e); });
        }
        protected virtual void Reader(JobPool.JobArguments e)
        {
            if (this._stopThreads || this._opc_server_access == null)
                return;

            var w = Stopwatch.StartNew();

            // A previous pass still holding the count means this one is skipped and logged rather
            // than run in parallel.
            if (_readerCount != 0)
            {
                Logs.CurrentLog.AddNew(AOTResource.MESSAGE_COMMUNICATION_THREADS_READER_ABORT, LogType.EASYTODIAGNOSE);
                return;
            }
            bool hasError = false;
            try
            {
                Interlocked.Increment(ref _readerCount);
                if (IsChannelReady())
                {
                    foreach (var item in this._variableBlocks)
                    {
                        var aMessage = new OpcServerItemDefs();
                        foreach (KeyValuePair<string, IS.Communication.Variable> variable in item)
                        {
                            // Access starts at readable and is raised to the variable's Status
                            // when that value is larger.
                            short access = (short)IS.OpcServerShared.OPCAccessRights.OPC_READABLE;
                            if ((short)variable.Value.Status > access)
                                access = (short)variable.Value.Status;
                            // The handle is the tag's hash code, so items with the same tag get
                            // the same handle.
                            aMessage.Add(new OpcServerItemDef() { ID = variable.Key, Handle = variable.Key.GetHashCode(), Access = access, Quality = (short)192, Value = variable.Value.Value });
                        }

                        // A null reply is logged and the loop goes on with the next block.
                        if (_opc_server_access.SetItemValues(aMessage) == null)
                        {
                            Logs.CurrentLog.AddNew("OPC Server reader communication error setting item values.", LogType.ERROR);
                        }
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                // WCF failures only replace the channel so the next pass can retry; hasError stays
                // false, so the timing message below is still logged.
                OpenChannel();
            }
            catch (CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                OpenChannel();
            }
            catch (System.Exception ec)
            {
                hasError = true;
                Logs.CurrentLog.AddNew(string.Format("OPC Server reader communication error. Message: '{0}'.", ec.Message), LogType.ERROR);
            }
            finally
            {
                // Runs on every exit from the try, so the guard is released even after an error.
                Interlocked.Decrement(ref this._readerCount);
            }
            w.Stop();
            if (!hasError)
            {
                // The count is all variables of the communication, not how many were actually
                // sent.
                Logs.CurrentLog.AddNew(string.Format("OPC Server found '{0}' variables to sync. It took {1} ms.", this._communication.Variables.Count, w.ElapsedMilliseconds), LogType.CONFIRMATION);
            }
        }
        protected virtual void Writer(JobPool.JobArguments e)
        {
            if (this._stopThreads || this._opc_server_access == null)
                return;

            if (this._writerCount != 0)
            {
                Logs.CurrentLog.AddNew(AOTResource.MESSAGE_COMMUNICATION_THREADS_WRITER_ABORT, LogType.EASYTODIAGNOSE);
                return;
            }
            try
            {
                Interlocked.Increment(ref this._writerCount);
                if (IsChannelReady())
                {
                    // Values written by OPC clients; a null list means nothing to store in this
                    // pass.
                    IList<OpcServerItemDef> i = _opc_server_access.GetItemValuesToSave();
                    if (i != null)
                    {
                        foreach (var item in i)
                        {
                            double? value = null;
                            if (item.Value_ToSave != null)
                            {
                                if (item.Value_ToSave is double || item.Value_ToSave is double?)
                                    value = (double?)item.Value_ToSave;
                                else
                                {
                                    try
                                    {
                                        value = Convert.ToDouble(item.Value_ToSave);
                                    }
                                    catch (Exception)
                                    {
                                        Logs.CurrentLog.AddNew(string.Format("OPC server writer couldn't convert '{0}' to double. Value ignored.", item.Value_ToSave), LogType.EASYTODIAGNOSE);
                                    }
                                }

                            }

                            if (value.HasValue)
                            {
                                IS.Communication.Variable var = null;
                                // Linear search that rebuilds each tag the same way as the
                                // constructor; the first match wins and unmatched IDs are dropped
                                // without a message.
                                foreach (var variable in this._communication.Variables)
                                {
                                    string variableName;
                                    if (this.TagsbyVarName)
                                        variableName = variable.Name.Trim();
                                    else
                                        variableName = variable.HysysVar.Trim();
                                    if (String.Equals(variableName, item.ID))
                                    {
                                        var = variable;
                                        break;
                                    }
                                }
                                if (var != null)
                                    var.Value_ToSave = value.Value;
                            }
                        }
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                // As in Reader, a WCF failure only opens a new channel for the next pass.
                OpenChannel();
            }
            catch (CommunicationObjectFaultedException)
            {
                OpenChannel();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                OpenChannel();
            }
            catch (System.Exception ec)
            {
                Logs.CurrentLog.AddNew(string.Format("OPC Server writer communication error. Message: '{0}'.", ec.Message), LogType.ERROR);
            }
            finally
            {
                Interlocked.Decrement(ref this._writerCount);
            }
        }
        public static void KillAllServers()
        {
            try
            {
                // Kills every process with this name, including any not started by this instance;
                // errors are ignored.
                var p = Process.GetProcessesByName("DANSrvNet4");
                foreach (var item in p)
                    item.Kill();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Stops the workers, clears the channel and then terminates the service processes.
        /// </summary>
        public override void Dispose()
        {
            // Set first so any pass in progress, a pending FinishStartingServer and OpenChannel
            // all return early.
            this._stopThreads = true;
            if (worker != null)
                worker.Dispose();
            base.Dispose();
            if (_fake_opc_connection != null)
            {
                _fake_opc_connection.Disconnect();
                _fake_opc_connection = null;
            }
            _opc_server_access = null;
            // The processes are killed last, after the workers and the channel have been released.
            KillAllServers();
        }
    }
}
