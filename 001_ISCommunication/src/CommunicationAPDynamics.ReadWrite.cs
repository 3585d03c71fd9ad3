/*
 * Moves variable values between the driver and the simulator object appACM, one flowsheet form
 * (data table) at a time, while the project is not in Simulate mode. Reader asks each table in
 * dataTables for all its values in one call, matches them by position to the definitions in
 * _varDataTableAccessModes, updates the shared _variables and publishes the updated set through
 * the EventAggregator. Writer goes the other way: for each table in _ACMVariables it builds one
 * value per variable with PreparaValoresAEnviar and sends them with EnviaAHysys. ExecuteNextStep
 * sets the step count and then reads once. Dispose cancels the loop and, depending on the project
 * globals, closes the simulator.
 */
using AspenTech.AspenOperatorTraining;
using IS.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using IS.Helper;
using static IS.Helper.JobPool;
using System.ComponentModel;
using Unity;
using Microsoft.Practices.Composite.Events;
using static IS.Communication.CommunicationHysys;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        public override void Reader(JobArguments e, CancellationToken token)
        {
            if (_Project == null) return;
            if (_Project.Globals.Simulate) return;
            var sw = new Stopwatch();
            sw.Start();
            // This return comes before the try, so no timing line is traced for this case.
            if (dataTables == null) return;
            try
            {
                foreach (KeyValuePair<string, object> dataTable in dataTables)
                {
                    // Cancellation is only checked between tables, so a table already being read
                    // is finished first.
                    if (token.IsCancellationRequested)
                    {
                        Traza("Reader cancelled by timeout.", LogType.DEBUG);
                        return;
                    }
                    ReadDatatable(dataTable.Key, dataTable.Value);
                }
            }
            finally
            {
                sw.Stop();
                Traza($"Reader took {sw.ElapsedMilliseconds} ms.", LogType.DEBUG);
            }
        }

        protected void ReadDatatable(string dataTable, dynamic variables)
        {
            object[] allValues = null;
            var allDefinitions = _varDataTableAccessModes[dataTable];
            if (allDefinitions == null) return;
            if (!(variables == null))
            {
                try
                {
                    // The returned array is matched by index to allDefinitions, so both must keep
                    // the same order.
                    allValues = appACM.Simulation.Flowsheet.Forms(dataTable).GetVariableValues(variables);
                    // A length mismatch drops the whole table: no variable is updated and nothing
                    // is published for it.
                    if (allValues == null || allDefinitions.Count != allValues.Length)
                    {
                        Traza($"Check variables, AllValues read null or AllDefinitions variables {allDefinitions.Count} different than AllValues.Length.", LogType.ERROR);
                        return;
                    }
                    JArray jVariables = SetVariables(allDefinitions, allValues, dataTable);

                    if (EventAggregator != null && jVariables != null)
                    {
                        EventAggregator.GetEvent<AOTUpdateVariablesEvent>().Publish(new AOTUpdateVariablesEventArgs()
                        {
                            ViewModelID = this.ViewModelID,
                            UpdateVariables = jVariables
                        });
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so Reader goes on with the next
                    // table.
                    Injection.WriteLine(e);
                }
            }
        }
        private Newtonsoft.Json.Linq.JArray SetVariables(IList<KeyValuePair<string, DataTableAccessMode>> allDefinitions, object[] allValues, string dataTable)
        {
            Newtonsoft.Json.Linq.JArray jsonObj = new Newtonsoft.Json.Linq.JArray();
            try
            {
                for (int i = 0; i < allDefinitions.Count(); i++)
                {
                    var definition = allDefinitions[i];

                    double valAsDouble = 0;
                    // Text that parses as a number is used as is. Otherwise "True" becomes 1 and
                    // "False" becomes 0. Any other text skips the variable. Parsing uses the
                    // current culture.
                    if (!Double.TryParse((string)allValues[i].ToString(), out valAsDouble))
                    {
                        bool valAsBool = false;
                        if (!Boolean.TryParse((string)allValues[i].ToString(), out valAsBool))
                            continue;
                        else
                            valAsDouble = valAsBool ? 1 : 0;
                    }

                    // Values whose key is not in _variables are ignored.
                    var key = IS.Core.Tag.generateKey("ProcessDataTable", dataTable, definition.Key);

                    if (_variables.ContainsKey(key))
                    {
                        var variable = _variables[key];
                        if (variable != null && !variable.IsConstant)
                        {
                            // Status is taken from the access mode only while it is Invalid, by
                            // casting the enum's numeric value.
                            if (variable.Status == VariableStatus.Invalid)
                                variable.Status = (VariableStatus)definition.Value;
                            // The raw read value is compared, so Value and Timestamp change only
                            // when it differs. The entry is still added on every cycle.
                            if (!Injection.IsEquivalentTo(variable.Value, allValues[i], variable.ExpectedType))
                            {
                                variable.Value = valAsDouble;
                                variable.Timestamp = DateTime.UtcNow;
                            }
                            // Each entry has the shape {"ID": [value, "yyyy-MM-dd HH:mm:ss", ms
                            // since _StartTime]}. Both times are local.
                            var offsetTimeInMilliseconds = (long)(DateTime.Now - _StartTime).TotalMilliseconds;
                            jsonObj.Add(new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(variable.ID.ToString(), new object[] { variable.Value, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), offsetTimeInMilliseconds })));
                        }
                    }
                }

                return jsonObj;

            }
            catch (Exception e)
            {
                Injection.WriteLine(e);

                // On failure the entries gathered so far are still returned and published.
                return jsonObj;
            }
        }

        public override void Writer(JobArguments e, CancellationToken ct)
        {
            if (_Project == null) return;
            if (_Project.Globals.Simulate) return;
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                List<ActionLogVariableDate> Actions = new List<ActionLogVariableDate>();
                // One list is reused for every table and cleared after each send.
                List<dynamic> Values = new List<dynamic>();
                foreach (KeyValuePair<string, List<Variable>> dataTable in _ACMVariables)
                {
                    if (ct.IsCancellationRequested)
                    {
                        Traza("Writer cancelled by timeout.", LogType.DEBUG);
                        return;
                    }
                    List<ActionLogVariableDate> tableActions = new List<ActionLogVariableDate>();
                    PreparaValoresAEnviar(dataTable, Values, tableActions);
                    // Pending values are cleared, and their actions logged, only once the table
                    // has taken them; otherwise they are sent again on the next cycle.
                    if (EnviaAHysys(Values, dataTable.Key))
                    {
                        Actions.AddRange(tableActions);
                        dataTable.Value.ForEach(v => v.Value_ToSave = null);
                    }
                    Values.Clear();
                }
                // Actions are logged after all tables are done. A cancelled run returns early, so
                // its collected actions are never logged.
                if (ActionLogEnabled && ActionLogs != null) ActionLogs.AddActions(Actions);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
            finally
            {
                sw.Stop();
                Traza($"Writer took {sw.ElapsedMilliseconds} ms.", LogType.DEBUG);
            }
        }

        protected void PreparaValoresAEnviar(KeyValuePair<string, List<Variable>> dataTable, List<dynamic> values, List<ActionLogVariableDate> actions)
        {
            DateTime d = DateTime.Now;
            foreach (Variable v in dataTable.Value)
            {
                // NaN marks that the variable has no new value to send.
                double value = double.NaN;
                // A pending operator value stays pending until the writer has sent it.
                if (v.Value_ToSave != null)
                {
                    value = Injection.ConvertTo<double>(v.Value_ToSave);
                    // The pending value is stored back as a double, so later cycles do not convert
                    // it again if the send fails.
                    v.Value_ToSave = value;
                }
                // For a constant, the default value replaces any pending value.
                if (v.IsConstant)
                    value = v.DefaultValue;

                // When there is no new value, the current Value is resent and no action is logged.
                // A pending or constant value is logged, so constants are logged on every cycle.
                if (Double.IsNaN(value))
                {
                    value = Injection.ConvertTo<double>(v.Value);

                }
                else
                {
                    actions.Add(new ActionLogVariableDate(v.ID, d, value));
                }
                // Values are added in the table's variable order, which EnviaAHysys relies on.
                values.Add(value);
            }
        }

        protected bool EnviaAHysys(List<dynamic> values, string DatatableKey)
        {
            if (values.Count > 0)
            {
                // The definitions must be an object[] with one entry per value. Otherwise false is
                // returned and the pending values stay for the next cycle.
                object[] allDefinitions = BuscarDatatable(DatatableKey) as object[];
                if (allDefinitions == null) return false;
                if (allDefinitions.Length != values.Count)
                {
                    Traza("Check variables, The count of values is incorrect.", LogType.ERROR);
                    return false;
                }
                try
                {
                    appACM.Simulation.Flowsheet.Forms(DatatableKey).SetVariableValues(allDefinitions, values.ToArray());
                }
                catch (Exception ex)
                {
                    Injection.WriteLine(ex);
                    // A failed set returns false, so Writer keeps the table's pending values.
                    return false;
                }
            }
            // A table with no variables counts as sent.
            return true;
        }

        public override void ExecuteNextStep()
        {
            try
            {
                // This source is never cancelled, so the following read always goes through every
                // table.
                var source = new CancellationTokenSource();
                CancellationToken ct = source.Token;
                // This exception is caught below and only logged.
                if (!_stepsToExecute.HasValue) throw new Exception("StepsToExecute has not been defined");
                if (_stopThreads || !_integratorRunning) return;
                Traza("Start executing a new cycle (Hysys Step by Step)...", LogType.INFO);
                appACM.Simulation.EndStepCount = _stepsToExecute.Value;
                Traza("Step by Step has finished.", LogType.INFO);
                // Values are read right after the step count is assigned, with no job arguments.
                Reader(null, ct);
            }
            catch (Exception e)
            {
                Injection.WriteLine(e);
            }
        }

        public override void Dispose()
        {
            // The read/write loop ends with the driver, also when the simulator stays open.
            if (_integratorLoop != null) _integratorLoop.Cancel();
            try
            {
                // Errors from the snapshot manager are swallowed so that shutdown goes on.
                ACMSnapshotManager.Dispose();
            }
            catch (Exception) { }
            // The simulator is closed only when there is one and it is not meant to stay open.
            // Each stage has its own try so a failure does not stop the next one.
            if (appACM != null && _Project != null && _Project.Globals != null && !_Project.Globals.LeaveHysysOpened)
            {
                try
                {
                    // The integrator is stopped before the document is closed.
                    if (_integratorRunning) StopIntegrator();
                    appACM.CloseDocument(false);
                }
                catch (Exception) { }
                try
                {
                    appACM.Quit();
                    // The process is killed only after Quit succeeds. If Quit throws, this is
                    // skipped.
                    if(_Project.Globals.KillHysys)
                        KillProcess();
                }
                catch (Exception) { }
            }
            // The base class is disposed in every case, whether or not the simulator was closed.
            base.Dispose();
        }
    }
}
