/*
 * Connects the communication layer to a running ACM or Aspen Dynamics application for a project.
 * EstablishCommunication finds the application instance by name and version, then opens the case
 * file from the project's temp folder. It then sets visibility, snapshot, timing and termination
 * options on the simulation. Any failure is logged through Traza and returned as false rather than
 * thrown, so callers must check the result before using appACM.
 */
namespace IS.Communication
{
    using System;
    using System.IO;

    using AspenTech.AspenOperatorTraining.Localization;

    using IS.Core;
    using IS.Helper;

    public partial class CommunicationAPDynamics : CommunicationBase
    {
        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                this.Traza("trying to establish communication ....", LogType.Debug);
                string status = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_LOADING, this.appName);
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                this.Traza(status, LogType.Debug);

                // The converted version decides which instance name is looked up below; an empty
                // result falls back to the unversioned name.
                ACMVersion = SimulatorVersionConvert.InternalVersionConvert(project.Globals.HysysVersion);
                string app = "";
                if (project.Globals.ConnectionType == ConnectionTypes.ACM)
                    app = "ACM Application";
                else if (project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
                    app = "AD Application";

                if (!string.IsNullOrEmpty(ACMVersion))
                {
                    // The name is the label, a space and the version, so an AD connection with
                    // version V looks up "AD Application V".
                    appACM = InstanceLocator.GetInstance(string.Format("{0} {1}", app, ACMVersion));
                }
                else
                {
                    appACM = InstanceLocator.GetInstance(app);
                }

                if (appACM == null)
                {
                    this.Traza(string.Format(AOTResource.MESSAGE_ERROR_OPEN_ACM_APPLICATION, this.appName), LogType.Error);
                    return false;
                }

                status = AOTResource.MESSAGE_COMMUNICATION_ACM_OPENING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                this.Traza(status, LogType.Debug);
                this.Traza(string.Format("Trying to open {0} project ....", this.appName), LogType.Debug);

                if (project.Globals.ExecuteStepByStep)
                {
                    // This is only assigned in step-by-step mode; otherwise _stepsToExecute keeps
                    // whatever value it already holds.
                    this._stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
                }

                this.TempACMFilePath = Path.Combine(project.TempFolderPath, project.Globals.CaseName);
                appACM.OpenDocument(this.TempACMFilePath);
                // Opening can return without loading a flowsheet, so both levels are checked
                // before any simulation setting is touched.
                if (appACM.Simulation == null || appACM.Simulation.Flowsheet == null)
                {
                    this.Traza(string.Format(AOTResource.MESSAGE_ERROR_OPEN_ACM_DOCUMENT, this.appName), LogType.Error);
                    return false;
                }

                this.Traza(string.Format("{0} project was opened ok.", this.appName), LogType.Debug);

                appACM.Activate();
                appACM.Visible = project.Globals.HysysVisible;
                appACM.Simulation.Results.AutoSnapshot = false;

                // A nonzero Acceleration becomes the communication interval in seconds, e.g. 5
                // gives a 5-second interval with sync factor 1; zero leaves the interval unchanged
                // and sets the factor to 0.
                if (project.Globals.Acceleration != 0)
                {
                    appACM.Simulation.TimeSettings.Options.CommunicationInterval = project.Globals.Acceleration;
                    appACM.Simulation.TimeSettings.Options.CommunicationUnits = "seconds";
                    appACM.Simulation.TimeSettings.Options.RealTimeSyncFactor = 1;

                }
                else
                    appACM.Simulation.TimeSettings.Options.RealTimeSyncFactor = 0;

                this._integratorRunning = this.IsIntegratorRunning;

                // A null or zero step count leaves the simulation's termination mode unchanged.
                if (this._stepsToExecute != null && this._stepsToExecute != 0)
                    appACM.Simulation.Termination = "OnIterations";

                this.Traza(string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_FINISHED_LOADING, this.appName), LogType.Debug);

                return true;
            }
            catch (Exception ex)
            {
                this.Traza(ex.ToString(), LogType.Error);
                return false;
            }
        }
    }
}
