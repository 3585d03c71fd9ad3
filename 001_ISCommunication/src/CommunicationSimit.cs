/*
 * Connects the program to a SIMIT simulation server over a duplex WCF net.tcp channel and drives
 * it through the lifecycle of the OPC base class. InitialisationStarted builds the endpoint
 * address, and EstablishCommunication connects, optionally reopens the configured project and
 * walks the server to its Init state. ToNoSimulation, ToLoaded and ToStop poll SimGetInfo every
 * 500 ms and send one command for each newly seen state until a target state appears. The result,
 * error text, info and ClientID fields are static, so they are shared with the SIMITClient
 * callbacks and the heartbeat thread. Dispose stops the run, can close the project, and then
 * disconnects.
 */
using IS.Core;
using IS.Helper;
using Newtonsoft.Json;
using Siemens.Simit.CS.CSAPI;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace IS.Communication
{
	public class CommunicationSimit : CommunicationOpc
	{
		/// <summary>
		/// Speed factor sent to SimSetSpeed and to every SimRun call; it starts at 1.
		/// </summary>
		private double speed_simit { get; set; }

		public CommunicationSimit(Project project) : base(project, true) 
		{
			speed_simit = 1;

			// Start status checking
			SimitFile = project.Globals.Simi_File;
			AutoResetEvent autoEvent = new AutoResetEvent(false);
			// 3600000 ms is one hour, used for both the first tick and the period, so the first
			// heartbeat comes an hour after construction.
			_heartbeatTimer = new Timer(heartbeatTimer_Tick, autoEvent, 3600000, 3600000);
		}

		/// <summary>
		/// Builds a tag from the zip name without its extension, e.g. OriginalZipPath
		/// "models/Plant.zip" gives "[SIMIT-Plant]".
		/// </summary>
		internal override void SetModuleName()
		{
			this.module_name = string.Format("[{0}-{1}]", "SIMIT", System.IO.Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
		}

		internal override void InitialisationStarted(IS.Core.Project project)
		{
			try
			{
				if (!string.IsNullOrEmpty(project.Globals.OPCIPAddress))
					_AddressTCPIP = $"net.tcp://{project.Globals.OPCIPAddress}:50800/ControlSystemServer";
				else
					_AddressTCPIP = null;
			}
			catch (Exception ce)
			{
				Traza(ce);
			}

			if (string.IsNullOrEmpty(_AddressTCPIP))
			{
				Traza("URI registry key for Simit cannot be found. Cannot continue", LogType.FATAL);
				throw new Exception("Cannot continue execution of Simit plugin.");
			}
			else
				Traza(string.Format("SIMIT -> Using TCP/IP address: '{0}'", _AddressTCPIP), LogType.INFORMATION);
		}

		/// <summary>
		/// Runs on a System.Threading.Timer thread and only logs the server state. It writes the
		/// static result, errormessage and info fields that the other methods also use. Every
		/// exception is caught and logged so none leaves the timer callback.
		/// </summary>
		public void heartbeatTimer_Tick(Object stateInfo)
		{
			AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;

			try
			{
				if (!SIMITClient.IsConnected)
				{
					Traza("SIMIT client is not connected during status checking. Please reloading project if needed.", LogType.ERROR);
					return;
				}

				info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (result != ControlSystemResult.OK)
				{
					Traza($"Couldn't retrieve info from SIMIT during heartbeat. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
					return;
				}

				Traza($"SIMIT has status of {info.state} at heartbeat.", LogType.INFORMATION);
			}
			catch (Exception ex)
			{
				Traza(ex.Message, LogType.FATAL);
			}
		}

		/// <summary>
		/// Order matters: the address from InitialisationStarted must exist. SimConnect supplies
		/// the ClientID used by every later call, and ToStop at the end leaves the server in Init,
		/// ready for SimRun. Returns false when connecting fails or anything throws, and returns
		/// true even when reopening the project only logs an error.
		/// </summary>
		internal override bool EstablishCommunication(IS.Core.Project project)
		{
			try
			{
				base.EstablishCommunication(project);

				SimitFile = project.Globals.Simi_File;

				var address = new EndpointAddress(_AddressTCPIP);
				// The second argument turns on a reliable session for the TCP binding.
				var binding = new NetTcpBinding(SecurityMode.None, true);

				client = new SIMITClient();
				// The InstanceContext wraps the SIMITClient so that server callbacks (CanExecute,
				// DoExecute, broadcasts) reach it over the same duplex channel.
				SIMITClient.proxy = DuplexChannelFactory<IControlSystem>.CreateChannel(new InstanceContext(client), binding, address);
				// SimConnect fills result, errormessage, connectedProjectPath and info by ref; the
				// returned ID is stored statically for the callbacks.
				ClientID = SIMITClient.proxy.SimConnect(ref result, ref errormessage, ref connectedProjectPath, ref info, null, "AOT Simit plugin");
				if (result == ControlSystemResult.OK)
				{
					SIMITClient.IsConnected = true;
				}
				else
				{
					SIMITClient.IsConnected = false;
					return false;
				}
				if (result == ControlSystemResult.OK)
				{
					Traza($"SIMIT Server connected with project at {connectedProjectPath}", LogType.INFORMATION);

					if (project.Tags.Any())
					{
						base.EstablishCommunication(project);
					}
				}
				else
				{
					Traza(result.ToString(), LogType.FATAL);
					client = null;
					return false;
				}

				if (!string.IsNullOrEmpty(SimitFile))
				{
					// ToNoSimulation returns "Success" or an error text; a failure is logged and
					// the reopen still goes ahead.
					var resultMessage = ToNoSimulation();
					if (resultMessage != "Success")
					{
						Traza($"Couldn't open project with SIMIT. SIMIT returned error message: '{resultMessage}'.", LogType.FATAL);
					}

					// Closing simatic user's project may cause an error at first time execution, should try closing the project and open it again
					try
					{
						Traza("SIMIT Server close project", LogType.DEBUG);
						SIMITClient.proxy.SimCloseProject(ClientID, ref result, ref errormessage);
					}
					catch (Exception)
					{

					}

					// Opens the configured file so the following ToStop initialises that project
					// rather than the one connected before.
					SIMITClient.proxy.SimOpenProject(ClientID, ref result, ref errormessage, SimitFile);
				}

                // Leaves the server in Init (or Error), whatever state the open or connect left it
                // in.
                ToStop();

				if (project.Globals.ExecuteStepByStep)
				{
					// Number of steps that each SimProceed in ExecuteNextStep advances.
					_stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
				}
			}
			catch (Exception e)
			{
				client = null;
				Traza(e.ToString(), LogType.FATAL);
				return false;
			}

			return true;
		}

		/// <summary>
		/// SIMIT adds no extra variables to the loaded set.
		/// </summary>
		internal override void LoadVariables_InjectExtraVariables(IS.Core.Project project)
		{
		}

		/// <summary>
		/// Calls the base first. Without a client it only records the speed; with a client that has
		/// lost its connection it logs FATAL and does not contact the server.
		/// </summary>
		public override void SetSpeed(double speed)
		{
			base.SetSpeed(speed);
			// Kept even without a connected client, so a later run uses the requested speed.
			speed_simit = speed;

			if (client == null)
				return;

			if (!SIMITClient.IsConnected)
			{
				Traza("SIMIT client is not connected. Cannot set speed. Please reloading project.", LogType.FATAL);
				return;
			}

			speed_simit = speed;

			SIMITClient.proxy.SimSetSpeed(ClientID, ref result, ref errormessage, speed_simit);
			if (result == ControlSystemResult.OK)
			{
				Traza($"Set SIMIT client with speed = {speed} finished.", LogType.INFORMATION);
			}
			else
			{
				Traza($"Couldn't set speed. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
			}
		}

		/// <summary>
		/// ToStop runs first so SimRun always starts from Init, even after an earlier run or error.
		/// Step-by-step projects use SyncMode.StepByStep and all others use Sync, both with the
		/// stored speed.
		/// </summary>
		public override void StartIntegrator()
		{
			base.StartIntegrator();

			if (client == null)
				return;

			if (!SIMITClient.IsConnected)
			{
				Traza("SIMIT client is not connected. Cannot start integrator. Please reloading project.", LogType.FATAL);
				return;
			}

			try
			{
				ToStop();

				if (_Project.Globals.ExecuteStepByStep)
				{
					SIMITClient.proxy.SimRun(ClientID, ref result, ref errormessage, SyncMode.StepByStep, speed_simit, 1);
				}
				else
				{
                    SIMITClient.proxy.SimRun(ClientID, ref result, ref errormessage, SyncMode.Sync, speed_simit, 1);
				}

				if (result == ControlSystemResult.OK)
				{
					Traza($"Integrator started successfully.", LogType.DEBUG);
				}
				else
				{
					Traza($"Couldn't start integrator. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
				}

			}
			catch (Exception ex)
			{
				Traza($"Error in starting integrator with error message: '{ex.Message}'.", LogType.FATAL);
			}
		}

		/// <summary>
		/// Sends SimStop only when the server reports Running and the project is not step-by-step.
		/// In step-by-step mode a Running server is left as it is, and any other state only logs at
		/// debug level.
		/// </summary>
		public override void StopIntegrator()
		{
			base.StopIntegrator();

			if (client == null)
				return;

			if (!SIMITClient.IsConnected)
			{
				Traza("SIMIT client is not connected. Cannot stop integrator. Please reloading project.", LogType.FATAL);
				return;
			}

			try
			{
				info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (info.state == SimState.Running)
				{
					if (!_Project.Globals.ExecuteStepByStep)
					{
						SIMITClient.proxy.SimStop(ClientID, ref result, ref errormessage);
						if (result == ControlSystemResult.OK)
						{
							Traza($"Integrator stopped successfully.", LogType.DEBUG);
						}
						else
						{
							Traza($"Couldn't stop integrator. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
						}
					}
				}
				else
				{
					Traza("SIMIT is not running. No need to stop integrator.", LogType.DEBUG);
				}
			}
			catch (Exception ex)
			{
				Traza($"Error in stopping integrator with error message: '{ex.Message}'.", LogType.FATAL);
			}
		}

		/// <summary>
		/// Throws when no step count was set, which happens when EstablishCommunication did not see
		/// ExecuteStepByStep. It returns quietly while threads are stopping or the integrator is
		/// off. Example: with 5 steps it sends SimProceed(..., 5), then Reader reads the values
		/// once, using a token from a local source.
		/// </summary>
		public override void ExecuteNextStep()
		{
			CancellationTokenSource cts = new CancellationTokenSource();
			CancellationToken ct = cts.Token;

			if (_stepsToExecute == null)
				throw new Exception("StepsToExecute have not been defined");

			if (_stopThreads || !_integratorRunning)
				return;

			if (!SIMITClient.IsConnected)
			{
				Traza("SIMIT client is not connected. Cannot execute next step. Please reloading project.", LogType.FATAL);
				return;
			}

			SIMITClient.proxy.SimProceed(ClientID, ref result, ref errormessage, (int)_stepsToExecute);
			if (result == ControlSystemResult.OK)
			{
				Traza($"Next step executed successfully with SIMIT.", LogType.DEBUG);
			}
			else
			{
				Traza($"Couldn't execute next step with SIMIT. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
			}

			Reader(null, ct);
		}

		/// <summary>
		/// Calls the base first, then asks the server to store the snapshot under snapshotID.
		/// Returns false when not connected, when SimCreateSnapshot fails, or on any exception.
		/// </summary>
		public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
		{
			base.SaveSnapshot(folder_path, name, snapshotID);

			if (!SIMITClient.IsConnected)
			{
				Traza("SIMIT client is not connected. Cannot execute save snapshot. Please reloading project.", LogType.FATAL);
				return false;
			}

			try
			{
				SIMITClient.proxy.SimCreateSnapshot(ClientID, ref result, ref errormessage, snapshotID);
				if (result == ControlSystemResult.OK)
				{
					Traza($"Save snapshot executed successfully with SIMIT.", LogType.DEBUG);
				}
				else
				{
					Traza($"Couldn't save snapshot with SIMIT. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
					return false;
				}

				// The file name joins name, snapshot ID and a path-safe module name with "@@". The
				// file body holds only the ID, and the server keeps the snapshot itself. The file
				// is written only when SimCreateSnapshot succeeds.
				using (StreamWriter file = new StreamWriter(System.IO.Path.Combine(folder_path, string.Format("{0}@@{1}@@{2}.sst", name, snapshotID, IS.Helper.Injection.MakePathSafe(this.Name)))))
				{
					file.Write(snapshotID);
				}

				return true;
			}
			catch (Exception ce)
			{
				Traza(ce);
				return false;
			}
		}

		/// <summary>
		/// Resolves the ".sst" file, reads the snapshot ID from it and trims it so a trailing
		/// newline does not become part of the ID. An empty file is logged and ignored.
		/// </summary>
		public override void LoadSnapshot(string path)
		{
			try
			{
				path = LoadSnapshot_FindRightFile(path, "sst");
				if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
				{
					Traza($"Cannot load snapshot for SIMIT. File '{path}' does not exist.", LogType.FATAL);
					return;
				}

				string data = "";

				using (StreamReader file = new StreamReader(path))
				{
					data = file.ReadToEnd();
				}
				if (string.IsNullOrEmpty(data))
				{
					Traza("Cannot load snapshot for SIMIT. File content is unparseable.", LogType.FATAL);
					return;
				}

				data = data.Trim();
				_LoadSnapshot(data);
			}
			catch (Exception ce)
			{
				Traza(ce);
				return;
			}
		}

		/// <summary>
		/// A server that is not in Open is first moved by ToLoaded to Open or Init, then
		/// SimLoadSnapshot runs and Reader refreshes the values. The local info hides the static
		/// field. The finally block clears _isLoadingSnapshot on every path, including the early
		/// returns.
		/// </summary>
		private void _LoadSnapshot(string snapshotID)
		{
			try
			{
				CancellationTokenSource cts = new CancellationTokenSource();
				CancellationToken ct = cts.Token;

				if (!SIMITClient.IsConnected)
				{
					Traza("SIMIT client is not connected. Cannot load snapshot. Please reloading project.", LogType.FATAL);
					return;
				}

				var info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (result != ControlSystemResult.OK)
				{
					Traza($"Couldn't load snapshot. Couldn't retrieve info from SIMIT. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
					return;
				}

				if (info.state != SimState.Open)
					ToLoaded();

				SIMITClient.proxy.SimLoadSnapshot(ClientID, ref result, ref errormessage, snapshotID);
				if (result != ControlSystemResult.OK)
				{
					Traza($"Couldn't load snapshot. Couldn't retrieve info from SIMIT. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
					return;
				}

				Reader(null, ct);
				Traza("Snapshot loaded successfully with SIMIT.", LogType.INFORMATION);
			}
			finally
			{
				_isLoadingSnapshot = false;
			}
		}

		/// <summary>
		/// Each pass polls the state, sends one command for it, sleeps 500 ms, and repeats until
		/// NoSimulation. Example: Running sends SimStop; if the next poll is still Running, nothing
		/// is resent; Open then sends SimClose, and NoSimulation ends the loop. Command results are
		/// not read here; the next poll shows their effect. A failed SimGetInfo returns its error
		/// text at once.
		/// </summary>
		private string ToNoSimulation()
		{
			SimInfo info = null,oldinfo = null;
			do
			{
				info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (result != ControlSystemResult.OK)
				{
					return $"During change state, Couldn't retrieve info from SIMIT. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.";
				}

				Traza("Will change to NoSimulation state, get the initial state as " + info.state, LogType.DEBUG);

				switch (info.state)
				{
					case SimState.Running:
						// Comparing with the previous poll sends each command once per state
						// change instead of every 500 ms while the server is still changing.
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimStop(ClientID, ref result, ref errormessage);
							Traza("Change to NoSimulation state. Try to stop.", LogType.DEBUG);
						}
						break;
					case SimState.Error:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimReset(ClientID, ref result, ref errormessage);
							Traza("Change to NoSimulation state. Try to reset.", LogType.DEBUG);
						}
						break;
					case SimState.Init:
					case SimState.Open:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimClose(ClientID, ref result, ref errormessage);
							Traza("Change to NoSimulation state. Try to close.", LogType.DEBUG);
						}
						break;
				}

				oldinfo = info;
				System.Threading.Thread.Sleep(500);
			} while (info != null && info.state != SimState.NoSimulation);

			return "Success";
		}

		/// <summary>
		/// Target is Open or Init: Running is stopped, Error is reset and NoSimulation is opened,
		/// while Open and Init need no command. Returns "Success" when a target state appears, or
		/// the SimGetInfo error text.
		/// </summary>
		private string ToLoaded()
		{
			SimInfo info = null, oldinfo = null;

			do
			{
				info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (result != ControlSystemResult.OK)
				{
					return $"During change state, Couldn't retrieve info from SIMIT. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.";
				}

				switch (info.state)
				{
					case SimState.Running:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimStop(ClientID, ref result, ref errormessage);
							Traza("Change to loaded state. Try to stop.", LogType.DEBUG);
						}
						break;
					case SimState.Error:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimReset(ClientID, ref result, ref errormessage);
							Traza("Change to loaded state. Try to reset.", LogType.DEBUG);
						}
						break;
					case SimState.NoSimulation:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimOpen(ClientID, ref result, ref errormessage);
							Traza("Change to loaded state. Try to open simulation.", LogType.DEBUG);
						}
						break;
					case SimState.Open:
						break;
					case SimState.Init:
						break;
				}

				oldinfo = info;
				System.Threading.Thread.Sleep(500);
			} while (info != null && info.state != SimState.Open && info.state != SimState.Init);

			return "Success";
		}

		/// <summary>
		/// Target is Init or Error. Example: starting in NoSimulation it sends SimOpen, sees Open
		/// and sends SimInit, then sees Init and ends after three polls and 1.5 s of sleep.
		/// Reaching Error also ends the loop and still returns "Success".
		/// </summary>
		private string ToStop()
		{
			SimInfo info = null, oldinfo = null;

			do
			{
				info = SIMITClient.proxy.SimGetInfo(ClientID, ref result, ref errormessage);
				if (result != ControlSystemResult.OK)
				{
					return $"During change state, Couldn't retrieve info from SIMIT. SimGetInfo returned result: '{result}' and error message: '{errormessage}'.";
				}

				switch (info.state)
				{
					case SimState.Running:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimStop(ClientID, ref result, ref errormessage);
							Traza("Change to stop state. Try to stop.", LogType.DEBUG);
						}
						break;
					case SimState.Open:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimInit(ClientID, ref result, ref errormessage);
							Traza("Change to stop state. Try to init simulation.", LogType.DEBUG);
						}
						break;
					case SimState.NoSimulation:
						if (oldinfo == null || oldinfo.state != info.state)
						{
							SIMITClient.proxy.SimOpen(ClientID, ref result, ref errormessage);
							Traza("Change to stop state. Try to open simulation.", LogType.DEBUG);
						}
						break;
					case SimState.Init:
						break;
					case SimState.Error:
						break;
				}

				oldinfo = info;
				System.Threading.Thread.Sleep(500);
			} while (info != null && info.state != SimState.Init && info.state != SimState.Error);

			return "Success";
		}

		/// <summary>
		/// StopIntegrator runs first, then the heartbeat timer is disposed so it cannot poll a
		/// closing connection. With CloseSimitProject set, the server is moved to NoSimulation
		/// before SimCloseProject, whose exceptions are swallowed. SimDisconnect comes last, before
		/// client is cleared and the base is disposed.
		/// </summary>
		public override void Dispose()
		{
			StopIntegrator();

			// Stop heartbeat
			if (_heartbeatTimer != null)
				_heartbeatTimer.Dispose();

			// Without a connection there is no project to close and no client to disconnect.
			if (client == null)
			{
				base.Dispose();
				return;
			}

			if (_Project.Globals.CloseSimitProject)
			{
				ToNoSimulation();
				try
				{
					SIMITClient.proxy.SimCloseProject(ClientID, ref result, ref errormessage);
					if (result != ControlSystemResult.OK)
					{
						Traza($"Couldn't close project. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
					}
				}
				catch (Exception)
				{
				}
			}

			SIMITClient.proxy.SimDisconnect(ClientID, ref result, ref errormessage);
			if (result == ControlSystemResult.OK)
			{
				Traza($"Disconnect executed successfully with SIMIT.", LogType.DEBUG);
			}
			else
			{
				Traza($"Couldn't disconnect. SIMIT returned result: '{result}' and error message: '{errormessage}'.", LogType.FATAL);
			}

			client = null;

			base.Dispose();
		}

		private string _AddressTCPIP;
		/// <summary>
		/// Static and shared by every instance, the heartbeat thread and all server calls; each
		/// proxy call overwrites it by ref.
		/// </summary>
		private static ControlSystemResult result;
		private string SimitFile;
		private static string errormessage;
		private static string connectedProjectPath;
		private static SimInfo info;
		/// <summary>
		/// Null before a successful connect and after Dispose; SetSpeed, StartIntegrator,
		/// StopIntegrator and Dispose check it.
		/// </summary>
		public SIMITClient client;
		/// <summary>
		/// Static so SIMITClient callbacks can answer the server with the same ID.
		/// </summary>
		public static int ClientID;
		private Timer _heartbeatTimer;
	}

	/// <summary>
	/// Receives server callbacks over the duplex channel. The static proxy and IsConnected are
	/// shared with CommunicationSimit, and the server's Exit command clears IsConnected.
	/// </summary>
	public class SIMITClient : IControlSystemCallback
	{
		readonly string module_name = "Simit";
		/// <summary>
		/// Sent back unchanged in answers to CanExecute and to DoExecute for services other than
		/// Exit and Proceed.
		/// </summary>
		public ControlSystemResult result { get; set; }
		public string errorMessage { get; set; }
		public static IControlSystem proxy { get; set; }
		public static bool IsConnected { get; set; }
		private static ControlSystemServiceParams commandReceivedParameters;
		public string InformationMessage { get; set; }

        /// <summary>
        /// Each callback overwrites InformationMessage, so it keeps only the latest message.
        /// </summary>
        public void SimBroadcastMessage(long time, ControlSystemResult result, string category, string source, string message, bool come)
        {
			InformationMessage = $"SimBroadcastMessage received:\r\ntime= {time}\r\nresult= {result}\r\ncategory= {category}\r\nsource= {source}\r\nmessage= {message}\r\ncome= {come}";
        }

		/// <summary>
		/// Answers every CanExecute request with the stored result and errorMessage, whatever the
		/// service.
		/// </summary>
		public void SimCommandCanExecute(ControlSystemServiceParams parameters)
		{
			InformationMessage = $"SimCommandCanExecute received for controller{CommunicationSimit.ClientID}, Service= {parameters.Service}";

			SIMITClient.proxy.SimCommandAnswerCanExecute(CommunicationSimit.ClientID, this.result, this.errorMessage, parameters);
		}

		public void SimCommandDoExecute(ControlSystemServiceParams parameters)
		{
			InformationMessage = $"SimCommandDoExecute received for controller{CommunicationSimit.ClientID}, Service= {parameters.Service}";

			// Exit marks the client disconnected, so later calls log "not connected". Proceed is
			// answered OK through doCommand, and other services get the stored result.
			switch (parameters.Service)
			{
				case ControlSystemService.Exit:
					IsConnected = false;
					break;
				case ControlSystemService.Proceed:
					commandReceivedParameters = parameters;
					doCommand();
					return;
				default:
					SIMITClient.proxy.SimCommandAnswerDoExecute(CommunicationSimit.ClientID, this.result, this.errorMessage, parameters.Service);
					return;
			}
			// Reached after Exit only: the other cases have answered once already.
			SIMITClient.proxy.SimCommandAnswerDoExecute(CommunicationSimit.ClientID, this.result, this.errorMessage, parameters.Service);
		}

		/// <summary>
		/// Only records the notification; a Run service also appends its sync mode to the text.
		/// </summary>
		public void SimCommandNotifyExecuted(ControlSystemServiceParams parameters, ControlSystemResult result, string errorMessage, SimInfo info)
		{
			InformationMessage = $"SimCommandNotifyExecuted received, Service= {parameters.Service}, result={result}, error={errorMessage}, info={info}";

			if (parameters.Service == ControlSystemService.Run)
			{
				InformationMessage += $"Run in {parameters.SyncMode} mode.";
			}
		}

		/// <summary>
		/// Answers with OK and no error text for the service last stored by SimCommandDoExecute.
		/// </summary>
		private void doCommand()
		{
			proxy.SimCommandAnswerDoExecute(CommunicationSimit.ClientID, ControlSystemResult.OK, null, commandReceivedParameters.Service);
		}
	}

}
