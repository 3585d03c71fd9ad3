/*
 * Builds a tag-to-spec map from the variables listed in a named flowsheet form, reaching
 * everything through late-bound dynamic calls on appACM. Each listed path is resolved on the
 * flowsheet, and paths that are null, unresolvable, untagged or throwing are skipped.
 */
using System;
using System.Collections.Generic;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        private Dictionary<string, string> GetTagsFromDataTable(string dataTableName)
        {
            try
            {
                dynamic dataTable;

                // Null here, unlike an empty dictionary, tells callers the application chain was
                // unavailable.
                if (appACM == null || appACM.Simulation == null || appACM.Simulation.Flowsheet == null)
                {
                    return null;
                }

                dataTable = appACM.Simulation.Flowsheet.Forms(dataTableName);
                if (dataTable == null)
                {
                    return null;
                }

                var result = new Dictionary<string, string>();
                foreach (dynamic dynamicVariablePath in dataTable.VariablesPaths)
                {
                    if (dynamicVariablePath == null)
                    {
                        continue;
                    }
                    try
                    {
                        dynamic dynHoldingRegister = appACM.Simulation.Flowsheet.Resolve(dynamicVariablePath);
                        if (dynHoldingRegister == null)
                        {
                            continue;
                        }
                        // Reading Tag gets its own try because a resolved object without that
                        // member throws at runtime.
                        try
                        {
                            if (string.IsNullOrEmpty(dynHoldingRegister.Tag))
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        // A repeated tag makes Add throw, which the catch below turns into a skip,
                        // so the first path carrying a tag wins.
                        result.Add(dynHoldingRegister.Tag, dynHoldingRegister.Spec);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Failures outside the per-path handling, such as enumerating VariablesPaths,
                // discard any partial result.
                return null;
            }
        }
    }
}
