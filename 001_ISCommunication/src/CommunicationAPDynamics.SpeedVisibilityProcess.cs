/*
 * Applies speed changes, toggles the modeler window and ends modeler processes for the APDynamics
 * communication class. SetSpeed first passes the speed to the base class, then stores it on the
 * "Speed" variable with a UTC timestamp. Exceptions in SetSpeed and MakeVisible are caught and
 * handed to Injection.WriteLine instead of being rethrown.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Threading;


using AspenTech.Visualisation.CommonShell.Infrastructure;
using IS.Helper;
using IS.Core;
using Siemens.Simit.CS.CSAPI;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        public override void SetSpeed(double speed)
        {
            try
            {
                base.SetSpeed(speed);

                // Only the first variable whose HysysVar is "Speed" is updated; any others with
                // that name are left unchanged.
                Variable speedTag = Variables.FirstOrDefault(v => v.HysysVar == "Speed");
                if (speedTag == null)
                {
                    // At this point the speed has already reached the base class, but no variable
                    // holds it.
                    Traza("Can't find speed tag.", LogType.Error);
                    return;
                }

                speedTag.Value_ToSave = speed;
                speedTag.Timestamp = DateTime.UtcNow;
                Traza($"Set speed changed to {speed} sucessfully.", LogType.Activity);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        public override void MakeVisible() 
        {
            try
            {
                // The new value is the inverse of IsACMVisible, so each call toggles the window.
                appACM.Visible = !IsACMVisible;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Kill Applied Dynamics process.
        /// </summary>
        private void KillProcess()
        {
            // Kills every process named AspenModeler, whether or not this class started it.
            foreach (Process p in Process.GetProcessesByName("AspenModeler"))
            {
                p.Kill();
            }
        }



    }

}
