/*
 * Collects the variable paths listed on a named flowsheet form of a dynamically bound simulation
 * application, and sorts them into a read list and a write list. The method returns silently if
 * the application, simulation, flowsheet or form is missing. Otherwise it clears both lists passed
 * in by the caller and then fills them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ServiceModel;
using IS.Helper;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        void GetVariablesPathsFromDataTable(string dataTableName, List<object> readVariablePathes, List<object> writeVariablePathes)
        {
            try
            {
                // If any link in this chain is missing, the caller's lists are left untouched, not
                // cleared.
                if (appACM == null) return;
                if (appACM.Simulation == null) return;
                if (appACM.Simulation.Flowsheet == null) return;
                dynamic dataTables = appACM.Simulation.Flowsheet;
                dynamic dataTable = dataTables.Forms(dataTableName);
                if (dataTable == null) return;
                readVariablePathes.Clear();
                writeVariablePathes.Clear();
                int ind = 0;
                foreach (var tmp in dataTable.VariablesPaths)
                {
                    ind++;
                    if (tmp != null)
                    {
                        try
                        {
                            // A path that is null, fails to resolve, or resolves to null is
                            // skipped and goes into neither list.
                            dynamic item = appACM.Simulation.Flowsheet.Resolve(tmp);
                            if (item == null) continue;
                            try
                            {
                                // If reading or casting Tag or Spec throws, the item is treated as
                                // if the property were empty, and it is skipped.
                                if (string.IsNullOrEmpty((string)(item.Tag))) continue;
                                if (string.IsNullOrEmpty((string)(item.Spec))) continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            // An item whose Spec is "Fixed" or "Initial" goes into both lists. Any
                            // other Spec puts the item in the read list only.
                            if (item.Spec == "Fixed" || item.Spec == "Initial")
                            {
                                writeVariablePathes.Add(tmp);
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        readVariablePathes.Add(tmp);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

	}
}
