// Stand-in for the automation objects of the simulator that CommunicationAPDynamics and the
// editor's APDynamicsCaseHelper reach by the ProgIDs "ACM Application" and "AD Application"
// (late-bound). A document is a text file, one line per flowsheet variable: form, path, tag, spec,
// value, and optionally units and description (tab-separated); lines
// "@snapshot, description, path, value" hold the results' snapshots. Anything else is skipped.
// A variable's name is its path; every form of a document is a table.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace APDynamicsCom
{
    [ProgId("ACM Application")]
    public class AcmApplication : ModelerApplication
    {
    }

    [ProgId("AD Application")]
    public class AdApplication : ModelerApplication
    {
    }

    public class ModelerApplication
    {
        private string _Path;

        public bool Visible { get; set; }

        /// <summary>
        /// The open document's simulation; null when none is open.
        /// </summary>
        public Simulation Simulation { get; private set; }

        /// <summary>
        /// The open document (its path); null when none is open.
        /// </summary>
        public string ActiveDocument
        {
            get { return Simulation == null ? null : _Path; }
        }

        public void OpenDocument(string path)
        {
            Simulation = Simulation.Read(path);
            _Path = path;
        }

        public void CloseDocument(bool save)
        {
            Simulation = null;
        }

        public void SaveDocument(string document)
        {
            SaveDocumentAs(document, true);
        }

        public void SaveDocumentAs(string path, bool overwrite)
        {
            if (Simulation == null) throw new InvalidOperationException("No document open.");
            if (!overwrite && File.Exists(path)) throw new IOException(string.Format("'{0}' exists.", path));
            Simulation.Write(path);
        }

        /// <summary>
        /// Brings the window to the front: the stand-in has none.
        /// </summary>
        public void Activate()
        {
        }

        public void Quit()
        {
            Simulation = null;
        }
    }

    public class Simulation
    {
        public Simulation()
        {
            Flowsheet = new Flowsheet();
            Results = new Results(Flowsheet);
            TimeSettings = new TimeSettings();
        }

        public Flowsheet Flowsheet { get; private set; }

        public Results Results { get; private set; }

        public TimeSettings TimeSettings { get; private set; }

        public string Termination { get; set; }

        public bool Running { get; private set; }

        public double EndStepCount { get; set; }

        /// <summary>
        /// This stub only sets Running, whatever wait is; no value changes and no time passes. The
        /// simulator's Run integrates the model, and with wait true it returns after the run ends.
        /// </summary>
        public void Run(bool wait)
        {
            Running = true;
        }

        public void Pause()
        {
            Running = false;
        }

        internal static Simulation Read(string path)
        {
            var simulation = new Simulation();
            foreach (var fields in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                double value;
                bool snapshot = fields[0] == "@snapshot";
                if (fields.Length < (snapshot ? 4 : 5) || fields.Length > (snapshot ? 4 : 7) || !double.TryParse(fields[snapshot ? 3 : 4], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) continue;
                if (snapshot) simulation.Results.Add(fields[1], fields[2], value);
                else simulation.Flowsheet.Add(fields[0], fields[1], fields[2], fields[3], value, fields.ElementAtOrDefault(5) ?? "", fields.ElementAtOrDefault(6) ?? "");
            }
            return simulation;
        }

        internal void Write(string path)
        {
            File.WriteAllLines(path, Flowsheet.Lines().Concat(Results.Lines()));
        }
    }

    public class TimeSettings
    {
        public TimeSettings()
        {
            Options = new TimeOptions();
        }

        public TimeOptions Options { get; private set; }
    }

    public class TimeOptions
    {
        public double CommunicationInterval { get; set; }

        public string CommunicationUnits { get; set; }

        public double RealTimeSyncFactor { get; set; }
    }

    public class FlowsheetVariable
    {
        public string Path { get; internal set; }

        public string Name
        {
            get { return Path; }
        }

        public string Units { get; internal set; }

        public string Description { get; internal set; }

        public string Tag { get; internal set; }

        public string Spec { get; internal set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// Its forms are read both as the collection Forms and as Forms(name), a form by name or null.
    /// </summary>
    public class Flowsheet : DynamicObject
    {
        private readonly Dictionary<string, Form> _Forms = new Dictionary<string, Form>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, FlowsheetVariable> Variables = new Dictionary<string, FlowsheetVariable>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string form, string path, string tag, string spec, double value, string units, string description)
        {
            FlowsheetVariable variable;
            if (!Variables.TryGetValue(path, out variable))
                Variables.Add(path, variable = new FlowsheetVariable { Path = path, Tag = tag, Spec = spec, Value = value, Units = units, Description = description });
            Form f;
            if (!_Forms.TryGetValue(form, out f)) _Forms.Add(form, f = new Form(form));
            f.Variables.Add(variable);
        }

        public IEnumerable<Form> Forms
        {
            get { return _Forms.Values; }
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Form form;
            if (binder.Name != "Forms" || args.Length != 1) return base.TryInvokeMember(binder, args, out result);
            result = args[0] != null && _Forms.TryGetValue(args[0].ToString(), out form) ? form : null;
            return true;
        }

        /// <summary>
        /// The editor passes the path as an object (an item of VariablesPaths).
        /// </summary>
        public FlowsheetVariable Resolve(object path)
        {
            FlowsheetVariable variable;
            return path != null && Variables.TryGetValue(path.ToString(), out variable) ? variable : null;
        }

        internal IEnumerable<string> Lines()
        {
            return _Forms.Values.SelectMany(f => f.Variables.Select(v => string.Join("\t", f.Name, v.Path, v.Tag, v.Spec, v.Value.ToString("R", CultureInfo.InvariantCulture), v.Units, v.Description)));
        }
    }

    /// <summary>
    /// A form (process data table): its variables, read and written by tag, in the given order.
    /// </summary>
    public class Form
    {
        internal readonly List<FlowsheetVariable> Variables = new List<FlowsheetVariable>();

        internal Form(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Type
        {
            get { return "Table"; }
        }

        public string[] VariablesPaths
        {
            get { return Variables.Select(v => v.Path).ToArray(); }
        }

        private FlowsheetVariable ByTag(object tag)
        {
            var variable = Variables.FirstOrDefault(v => string.Equals(v.Tag, Convert.ToString(tag), StringComparison.OrdinalIgnoreCase));
            if (variable == null) throw new ArgumentException(string.Format("No variable tagged '{0}' in form '{1}'.", tag, Name));
            return variable;
        }

        public object[] GetVariableValues(object[] tags)
        {
            return tags.Select(t => (object)ByTag(t).Value).ToArray();
        }

        /// <summary>
        /// Only Fixed and Initial variables take a value; the others are computed.
        /// </summary>
        public void SetVariableValues(object[] tags, object[] values)
        {
            if (tags.Length != values.Length) throw new ArgumentException("Tags and values differ in count.");
            for (int i = 0; i < tags.Length; i++)
            {
                var variable = ByTag(tags[i]);
                if (variable.Spec == "Fixed" || variable.Spec == "Initial")
                    variable.Value = Convert.ToDouble(values[i], CultureInfo.InvariantCulture);
            }
        }
    }

    public class Snapshot
    {
        internal readonly Dictionary<string, double> Values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        public string Description { get; internal set; }
    }

    public class Results
    {
        private readonly Flowsheet _Flowsheet;
        private readonly List<Snapshot> _Snapshots = new List<Snapshot>();

        internal Results(Flowsheet flowsheet)
        {
            _Flowsheet = flowsheet;
        }

        public bool AutoSnapshot { get; set; }

        public int SnapshotCount
        {
            get { return _Snapshots.Count; }
        }

        /// <summary>
        /// Re-reads the results list: the stand-in keeps it up to date.
        /// </summary>
        public void Refresh()
        {
        }

        public Snapshot GetSnapshot(int index)
        {
            return _Snapshots[index];
        }

        public void Delete(Snapshot snapshot)
        {
            _Snapshots.Remove(snapshot);
        }

        public Snapshot TakeSnapshot(string description)
        {
            var snapshot = new Snapshot { Description = description };
            foreach (var v in _Flowsheet.Variables.Values) snapshot.Values[v.Path] = v.Value;
            _Snapshots.Add(snapshot);
            return snapshot;
        }

        public Snapshot FindSnapshot(string description)
        {
            return _Snapshots.LastOrDefault(s => s.Description == description);
        }

        public void CopyValues(Snapshot snapshot)
        {
            foreach (var value in snapshot.Values)
            {
                var variable = _Flowsheet.Resolve(value.Key);
                if (variable != null) variable.Value = value.Value;
            }
        }

        internal void Add(string description, string path, double value)
        {
            var snapshot = _Snapshots.LastOrDefault(s => s.Description == description) ?? TakeEmpty(description);
            snapshot.Values[path] = value;
        }

        private Snapshot TakeEmpty(string description)
        {
            var snapshot = new Snapshot { Description = description };
            _Snapshots.Add(snapshot);
            return snapshot;
        }

        internal IEnumerable<string> Lines()
        {
            return _Snapshots.SelectMany(s => s.Values.Select(v => string.Join("\t", "@snapshot", s.Description, v.Key, v.Value.ToString("R", CultureInfo.InvariantCulture))));
        }
    }
}
