/*
 * Saves the simulation case together with a fresh results snapshot. Earlier snapshots described as
 * "AOTSnapshot" are deleted, a new one is taken, and the document is saved into the given folder.
 * Any exception becomes a false return.
 */
using System;
using System.IO;
using System.Timers;
using IS.Helper;
using Color = System.Windows.Media.Color;
using Task = System.Threading.Tasks.Task;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        public override bool SaveSnapshot(string path, string name, string snapshotID)
        {
            base.SaveSnapshot(path, name, snapshotID);

            try
            {
                // Only the extension of the case name is used, so the copy keeps the case's file
                // type.
                var notWebVersion = new FileInfo(this._Project.Globals.CaseName);
                // For example, name "Run", snapshotID "7", link Name "Link1" and case "plant.acmf"
                // give "Run@@7@@Link1.acmf" inside path.
                var fullpath = Path.Combine(path, string.Format("{0}@@{1}@@{2}{3}", name, snapshotID, Name, notWebVersion.Extension));
                this.appACM.Simulation.Results.Refresh();
                // Remove earlier snapshots taken by this link
                if (this.appACM.Simulation.Results.SnapshotCount != 0)
                    for (var i = 0; i < this.appACM.Simulation.Results.SnapshotCount; i++)
                    {
                       var snapshot = this.appACM.Simulation.Results.GetSnapshot(i);
                       // Only snapshots with exactly this description are deleted; all others
                       // stay.
                       if (snapshot.Description == "AOTSnapshot")
                       {
                           this.appACM.Simulation.Results.Delete(snapshot);
                       }
                    }

                this.appACM.Simulation.Results.Refresh();
                this.appACM.Simulation.Results.TakeSnapshot("AOTSnapshot");
                this.appACM.SaveDocumentAs(fullpath, true);
                Traza(string.Format("Snapshot {0} Saved.", fullpath), LogType.Information);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged here rather than passed on to the caller.
                Injection.WriteLine(ex);
                return false;
            }
        }
    }
}
