/*
 * Keeps an OPC UA service in step with a communication's variables over a WCF channel. The
 * constructor groups the variables into blocks keyed by tag name. StartUAService makes sure one
 * service process runs, opens the channel and starts the Reader and Writer background jobs one
 * second later. Reader pushes each block through SetItemValues, and Writer copies client-written
 * values into the matching variables' Value_ToSave. WCF failures reopen the channel, and Dispose
 * sets _stopThreads, drops the channel and kills the service processes.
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
    public class UAServer : Base
    {
        protected JobPool worker;
        /// <summary>
        /// Nonzero while a Reader pass runs; a pass that finds it set is skipped and logged.
        /// </summary>
        internal int _readerCount = 0;
        internal int _writerCount = 0;
        internal int _synchroniserCount = 0;
        /// <summary>
        /// Volatile so the flag set by Dispose is seen by the background passes.
        /// </summary>
        internal volatile bool _stopThreads = false;

        readonly string _dansrv_path;
        readonly bool TagsbyVarName;
        IServerAccessChn _opc_server_access = null;
        readonly IS.Communication.ICommunication _communication = null;
        /// <summary>
        /// Blocks of at most 100 variables keyed by trimmed tag; Reader sends one SetItemValues
        /// call per block.
        /// </summary>
        readonly List<Dictionary<string, IS.Communication.Variable>> _variableBlocks;

        public UAServer(string dansrv_path, IS.Communication.ICommunication communication, bool ExportTagsByName)
        {
            this.TagsbyVarName = ExportTagsByName;
            _dansrv_path = dansrv_path;
            // A missing executable throws before the communication is looked at.
            if (!File.Exists(dansrv_path))
            {
                throw new FileNotFoundException(dansrv_path);
            }
            _communication = communication;
            if (_communication == null)
            {
                // A null communication is only logged, so the object is left without variable
                // blocks.
                Logs.CurrentLog.AddNew("Communication cannot be null", LogType.ERROR);
                return;
            }
            _variableBlocks = new List<Dictionary<string, IS.Communication.Variable>>();
            Dictionary<string, IS.Communication.Variable> d = null;
            foreach (var item in _communication.Variables)
            {
                // A new block starts once the current one holds 100 entries; 230 variables give
                // blocks of 100, 100 and 30.
                if (d == null || d.Count > 99)
                {
                    d = new Dictionary<string, IS.Communication.Variable>();
                    _variableBlocks.Add(d);
                }
                string variableName;
                // The tag is the variable name or its HysysVar field; Writer must build its lookup
                // names the same way.
                if (this.TagsbyVarName)
                    variableName = item.Name.Trim();
                else
                    variableName = item.HysysVar.Trim();
                // Duplicate trimmed tags in one block make Add throw and abort construction.
                d.Add(variableName, item);
            }
        }
        /// <summary>
        /// With no service process or more than one, all of them are killed and the service is
        /// restarted. Exceptions are logged and not rethrown.
        /// </summary>
        public void StartUAService()
        {
            try
            {
                var p = Process.GetProcessesByName("uaPLUS.Net4");
                if (p.Length != 1)
                {
                    foreach (var item in p)
                    {
                        item.Kill();
                    }
                    // The service and the process share the name uaPLUS.Net4; zero processes or
                    // two or more both cause a kill and restart.
                    WinServiceTools.StartService("uaPLUS.Net4", 0);
                }
                OpenChannel();
                // Worker startup runs on a pool thread so this method returns without waiting for
                // the service.
                ThreadPool.QueueUserWorkItem(FinishStartingServer);
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew(string.Format("OPC UA service start error. Message: '{0}'.", ex.Message), LogType.ERROR);
            }
        }
        private void FinishStartingServer(object state)
        {
            // Waits a second for the service; if Dispose ran meanwhile, no workers are created.
            Thread.Sleep(1000);
            if (this._stopThreads)
                return;
            InitWorkers();
        }
        private void OpenChannel()
        {
            if (this._stopThreads)
                return;
            // The argument names an endpoint in the application configuration, which supplies
            // address and binding.
            var channelFactory = new ChannelFactory<IServerAccessChn>("UAServerAccess");
            _opc_server_access = channelFactory.CreateChannel();
        }
        private bool IsChannelReady()
        {
            try
            {
                // Each check builds and disposes its own factory; any exception means not ready.
                using (var channelFactory = new ChannelFactory<IServerAccessChn>("UAServerAccess"))
                {
                    return channelFactory.CreateChannel().IsRunning();
                }
            }
            catch (Exception) { return false; }
        }
        private void InitWorkers()
        {
            string name = this._communication.Name;
            // The pool is named after the communication and runs the Reader and Writer background
            // jobs.
            worker = new JobPool(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS, name), 2);
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS_READER, name), 500, (e) => { Reader(e); });
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_COMMUNICATION_MANAGER_THREADS_WRITER, name), 500, (e) => { Writer(e); });
        }
        protected virtual void Reader(JobPool.JobArguments e)
        {
            if (this._stopThreads || this._opc_server_access == null)
                return;

            var w = Stopwatch.StartNew();

            // Skips this pass while an earlier Reader is still inside its try block.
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
                            // Access begins as readable and takes the variable's Status when that
                            // is larger.
                            short access = (short)IS.OpcServerShared.OPCAccessRights.OPC_READABLE;
                            if ((short)variable.Value.Status > access)
                                access = (short)variable.Value.Status;
                            // The handle is the tag's hash code, and Value is the variable's
                            // current value.
                            aMessage.Add(new OpcServerItemDef() { ID = variable.Key, Handle = variable.Key.GetHashCode(), Access = access, Quality = (short)192, Value = variable.Value.Value });
                        }

                        // A null reply is logged, and the remaining blocks are still sent.
                        if (_opc_server_access.SetItemValues(aMessage) == null)
                        {
                            Logs.CurrentLog.AddNew("OPC Server reader communication error setting item values.", LogType.ERROR);
                        }
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                // A WCF failure replaces the channel for the next pass and does not set hasError,
                // so the timing message is still written.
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
                // Releases the guard on every path out of the try.
                Interlocked.Decrement(ref this._readerCount);
            }
            w.Stop();
            if (!hasError)
            {
                // Reports the total variable count, whatever was actually sent.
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
                    // Checked again after the readiness call, since Dispose may have set the flag
                    // or cleared the channel while that call ran.
                    if (this._stopThreads || this._opc_server_access == null)
                        return;

                    // Client-written values; null means nothing to copy in this pass.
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
                                // Scans all variables in order for the first trimmed tag equal to
                                // the item ID; items with no match are ignored.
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
                // Communication errors reopen the channel; other exceptions are only logged.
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
                // Kills every process with this name, not just one started here; failures are
                // ignored.
                var p = Process.GetProcessesByName("uaPLUS.Net4");
                foreach (var item in p)
                    item.Kill();
            }
            catch (Exception) { }
        }
        public override void Dispose()
        {
            // Set before anything is released so that running passes and pending startup stop
            // early.
            this._stopThreads = true;
            if (worker != null)
                worker.Dispose();
            base.Dispose();
            _opc_server_access = null;
            // The service processes are killed only after the workers and the channel have been
            // released.
            KillAllServers();
        }
    }
}
