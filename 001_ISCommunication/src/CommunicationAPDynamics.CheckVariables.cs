/*
 * Validates every variable bound to a process data table against the tags that table actually
 * exposes, marking mismatches with HasError and recording issues. CheckVariables groups the
 * variables by their PAR2 table name and reads each table's tags through GetTagsFromDataTable. It
 * maps each tag's value to an access mode, then fills the shared per-table dictionaries
 * _varDataTableAccessModes and _ACMVariables. Variables with no matching tag are flagged. After
 * each table, whether it succeeded or threw, CargaDatatables reloads the tables.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.ServiceModel;
using IS.Core;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Communication
{
    /// <summary>
    /// Interfaz de comunicación con Aspentech Dynamics Server
    /// </summary>
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        /// <summary>
        /// Set HasError = true for the variables which are not in Table Column
        /// </summary>
        internal override void CheckVariables(Project project)
        {
            #region Process Data Tables

            // Distinct collapses the variables to one pass per table name, so an empty or null
            // PAR2 is handled once for all variables that lack it.
            foreach (var dataTable in Variables.Where(v => v.IsProcessDataTable).Select(v => v.PAR2).Distinct()) {
                // Comprobar que no sea null I.E porque no se ha rellenado la tabal Columna o el contenido del datatable esta vacio.
                if (string.IsNullOrEmpty(dataTable)) {
                    // Every variable with an empty PAR2 is flagged here, because no table lookup
                    // is possible for it.
                    foreach (var variable in Variables.Where(v => v.IsProcessDataTable && string.IsNullOrEmpty(v.PAR2))) {
                        variable.HasError = true;
                        string msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_ERROR_DATATABLE_FIELD_EMPTY, variable.Name, dataTable);
                        Traza(msg, LogType.ERROR);
                        Issues.Add(new CommunicationIssue_Error(variable, msg));
                    }
                    continue;
                }

                Dictionary<string, string> tags = GetTagsFromDataTable(dataTable);
                // A null result means the table could not be read, so every variable pointing at
                // it becomes an error instead of being matched tag by tag.
                if (tags == null) {
                    foreach (var v in Variables.Where(v => v.IsProcessDataTable && v.PAR2 == dataTable)) {
                        v.HasError = true;
                        string msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_ERROR_DATATABLE_NO_EXIST, v.Name, dataTable);
                        Traza(msg, LogType.ERROR);
                        Issues.Add(new CommunicationIssue_Error(v, msg));
                    }
                    continue;
                }
                // post check: entry in dataTable but not in TC (ReadOnly = false)
                try {
                    // Starts as all variables of this table; each one matched to a tag is removed,
                    // so whatever remains has no tag in the table.
                    List<Variable> varsRemove = Variables.Where(v => v.IsProcessDataTable && v.PAR2 == dataTable).ToList();

                    // Entries are created lazily and then only appended to, so repeated tables or
                    // calls add to the existing lists.
                    if (!_varDataTableAccessModes.ContainsKey(dataTable)) {
                        _varDataTableAccessModes.Add(dataTable, new List<KeyValuePair<string, CommunicationHysys.DataTableAccessMode>>());
                    }
                    foreach (var tag in tags.Keys) {
                        if (tags[tag] == null) continue;
                        // Only the values "Fixed" and "Initial" give ReadWrite; any other non-null
                        // value gives Read. Example: {A:"Fixed", B:"Free", C:null} yields A
                        // ReadWrite, B Read, and C skipped.
                        var accessType = tags[tag] == "Fixed" || tags[tag] == "Initial"
                            ? CommunicationHysys.DataTableAccessMode.ReadWrite
                            : CommunicationHysys.DataTableAccessMode.Read;
                        _varDataTableAccessModes[dataTable].Add(new KeyValuePair<string, CommunicationHysys.DataTableAccessMode>(tag, accessType));
                        dynamic variable = Variables.GetVariable("ProcessDataTable", dataTable, tag);
                        if (variable != null) {
                            // The access mode is cast by its underlying value onto the variable's
                            // status.
                            variable.Status = (VariableStatus)accessType;
                            varsRemove.Remove(variable);
                        }
                    }
                    if (!_ACMVariables.ContainsKey(dataTable)) {
                        _ACMVariables.Add(dataTable, new List<Variable>());
                    }
                    List<string> varsNotImported = new List<string>();
                    // The second pass repeats the lookup to find tags that have no imported
                    // variable and to collect ReadWrite variables for _ACMVariables.
                    foreach (var tag in tags.Keys) {
                        if (tags[tag] == null) continue;
                        dynamic variable = Variables.GetVariable("ProcessDataTable", dataTable, tag);
                        if (variable == null) {
                            varsNotImported.Add(tag);
                        }
                        if (variable != null && variable.Status == VariableStatus.ReadWrite) {
                            _ACMVariables[dataTable].Add(variable);
                        }
                    }
                    // Throwing here leaves the whole method after the finally block runs, so later
                    // tables are not checked and leftover variables of this table are not flagged.
                    if (varsNotImported.Count > 0) {
                        throw new ArgumentException(string.Format("Not all variables from '{0}' {1} DataTable have been imported. Please check the following variables: {2}", dataTable, appName, string.Join(", ", varsNotImported.ToArray())));
                    }
                    // These variables get HasError set, yet their issue is recorded as a warning
                    // rather than an error.
                    foreach (var v in varsRemove) {
                        v.HasError = true;
                        string msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_ERROR_VARIABLE_NO_EXIST, v.Name, dataTable);
                        Traza(msg, LogType.ERROR);
                        Issues.Add(new CommunicationIssue_Warning(v, msg));
                    }

                    #region Duplicate check

                    List<string> varList = new List<string>();
                    foreach (var v in varsRemove) {
                        // The key is lower-cased, so names that differ only in case count as
                        // duplicates. Only leftover unmatched variables are compared, and only the
                        // second and later occurrences are reported.
                        string name = string.Format("{0}_{1}", dataTable, v.Name).ToLower();
                        if (varList.Contains(name)) {
                            string msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_ERROR_DUPLICATE_VARIABLE, dataTable, v.Name);
                            Traza(msg, LogType.ERROR);
                            Issues.Add(new CommunicationIssue_Warning(v, msg));
                        }
                        else {
                            varList.Add(name);
                        }
                    }
                    #endregion - - -
                }
                finally {
                    //load the datatable because tag could be append
                    CargaDatatables();
                }

            }

            #endregion  
        }
    }
}
