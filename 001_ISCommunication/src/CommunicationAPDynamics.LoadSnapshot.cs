/*
 * Loads a saved snapshot into the ACM application by resolving which file to open, reopening it as
 * the current document and copying the values of the snapshot named "AOTSnapshot" into the live
 * results, then reloading data tables and reading values back; _isLoadingSnapshot stays set for
 * the whole load and the finally block clears it on every exit path.
 */
using System;
using System.IO;
using System.Windows;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
#region Snapshots

        public override void LoadSnapshot(string path)
        {
            var cts = new System.Threading.CancellationTokenSource();
            var ct = cts.Token;
            try
            {
                _isLoadingSnapshot = true;
                var fi = new FileInfo(_Project.Globals.CaseName);
                // The extension is taken without its dot, so a case name of "plant.acmf" gives
                // "acmf".
                var extension = fi.Extension.Replace(".", "");
                path = LoadSnapshot_FindRightFile(path, extension);
                // A missing file returns before anything in the application is touched.
                if (!File.Exists(path))
                    return;

                var isIntegratorRunning = IsIntegratorRunning;
                var wasvisible = appACM.Visible;

                if (isIntegratorRunning)
                    StopIntegrator();

                appACM.CloseDocument(false);

                appACM.OpenDocument(path);
                // By this point the previous document is already closed, so an open failure leaves
                // no document loaded.
                if (appACM.Simulation == null || appACM.Simulation.Results == null)
                {
                    Traza(string.Format(AOTResource.MESSAGE_ERROR_OPEN_ACM_DOCUMENT, appName), LogType.LOGFILE);
                    return;
                }
                appACM.Activate();

                appACM.Visible = wasvisible;
                // Refresh runs before the count check so it reflects the newly opened file.
                appACM.Simulation.Results.Refresh();

                if (appACM.Simulation.Results.SnapshotCount == 0)
                {
                    Traza(string.Format(AOTResource.MESSAGE_CANNOT_FIND_SNAPSHOT, Path.GetFileName(path)), LogType.LOGFILE);
                    return;
                }
                // Having snapshots is not enough; only this exact name is loaded.
                var snapshot = appACM.Simulation.Results.FindSnapshot("AOTSnapshot");
                if (snapshot == null)
                {
                    Traza(string.Format(AOTResource.MESSAGE_CANNOT_FIND_SNAPSHOT, Path.GetFileName(path)), LogType.LOGFILE);
                    return;
                }

                appACM.Simulation.Results.CopyValues(snapshot);
                CargaDatatables();
                Reader(null, ct);
                Traza(string.Format("Snapshot {0} Loaded.", path), LogType.INFO);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so callers cannot tell a failed load
                // from a successful one.
                Injection.WriteLine(e);
            }
            finally
            {
                _isLoadingSnapshot = false;
            }
        }
#endregion
    }

}
