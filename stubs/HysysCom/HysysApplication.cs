// Stand-in for the automation objects of the simulator that CommunicationHysys and the editor
// (HYSYSCaseHelper, the data table import) reach by the ProgID "HYSYS.Application.NewInstance"
// (late-bound). A case is a text file, one line per data table entry: table, name, can-modify
// (True/False), value, and optionally units and description (tab-separated); a line "@stream,
// name, attached operations (comma-separated)" is a stream of the flowsheet; other lines are
// skipped. Saving writes the case back in that form. The integrator keeps the simulated time in
// seconds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace HysysCom
{
    [ProgId("HYSYS.Application.NewInstance")]
    public class HysysApplication
    {
        public HysysApplication()
        {
            SimulationCases = new SimulationCases();
        }

        public bool Visible { get; set; }

        public SimulationCases SimulationCases { get; private set; }

        public void Quit()
        {
            SimulationCases.Cases.Clear();
        }
    }

    public class SimulationCases
    {
        internal readonly List<SimulationCase> Cases = new List<SimulationCase>();

        public SimulationCase Open(string path)
        {
            var simCase = new SimulationCase(this, path);
            Cases.Add(simCase);
            return simCase;
        }
    }

    public class SimulationCase
    {
        private readonly SimulationCases _Cases;
        private string _Path;

        internal SimulationCase(SimulationCases cases, string path)
        {
            _Cases = cases;
            _Path = path;
            DataTables = new Collection<DataTable>("data table");
            Flowsheet = new Flowsheet();
            Solver = new Solver();
            foreach (var fields in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                bool canModify;
                double value;
                if (fields.Length == 3 && fields[0] == "@stream")
                {
                    Flowsheet.Streams.GetOrAdd(fields[1], () => new Stream(fields[1], fields[2].Split(',')));
                    continue;
                }
                if (fields.Length < 4 || fields.Length > 6 || !bool.TryParse(fields[2], out canModify) || !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) continue;
                DataTables.GetOrAdd(fields[0], () => new DataTable()).VarDefinitions
                    .GetOrAdd(fields[1], () => new VarDefinition(fields[1], fields.ElementAtOrDefault(4) ?? "", fields.ElementAtOrDefault(5) ?? "", new CaseVariable(canModify, value)));
            }
        }

        public Collection<DataTable> DataTables { get; private set; }

        public Flowsheet Flowsheet { get; private set; }

        public Solver Solver { get; private set; }

        public bool Visible { get; set; }

        public void Save()
        {
            var entries = DataTables.Items.SelectMany(t => t.Value.VarDefinitions.Items.Values.Select(d => string.Join("\t", t.Key, d.Tag, d.Variable.CanModify,
                d.Variable.Value.ToString("R", CultureInfo.InvariantCulture), d.Units, d.Description)));
            var streams = Flowsheet.Streams.Items.Values.Select(s => string.Join("\t", "@stream", s.name, string.Join(",", s.AttachedOpers.Names)));
            File.WriteAllLines(_Path, entries.Concat(streams));
        }

        /// <summary>
        /// Writes the case to another file, which it is from then on.
        /// </summary>
        public void SaveAs(string path)
        {
            _Path = path;
            Save();
        }

        public void Close(bool save)
        {
            _Cases.Cases.Remove(this);
        }
    }

    /// <summary>
    /// Items by name, read as the indexed property Item or the method Item; an unknown name is
    /// an error, as in the program.
    /// </summary>
    public class Collection<T> : NamedItems<T>, IEnumerable
    {
        internal Collection(string kind)
            : base(kind)
        {
        }

        public string[] Names
        {
            get { return Items.Keys.ToArray(); }
        }

        internal T GetOrAdd(string name, Func<T> create)
        {
            T item;
            if (!Items.TryGetValue(name, out item)) Items.Add(name, item = create());
            return item;
        }

        public T Item(string name)
        {
            return this[name];
        }

        public IEnumerator GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }
    }

    /// <summary>
    /// The indexed property Item of a collection; a base of its own, as a class cannot also hold
    /// the method of that name.
    /// </summary>
    public class NamedItems<T>
    {
        private readonly string _Kind;
        internal readonly Dictionary<string, T> Items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal NamedItems(string kind)
        {
            _Kind = kind;
        }

        public T this[string name]
        {
            get
            {
                T item;
                if (name == null || !Items.TryGetValue(name, out item)) throw new ArgumentException(string.Format("No {0} '{1}'.", _Kind, name));
                return item;
            }
        }
    }

    public class DataTable
    {
        public DataTable()
        {
            VarDefinitions = new Collection<VarDefinition>("entry");
        }

        public Collection<VarDefinition> VarDefinitions { get; private set; }

        public object[] GetAllVarDefinitions()
        {
            return VarDefinitions.Items.Values.ToArray<object>();
        }
    }

    public class VarDefinition
    {
        internal VarDefinition(string tag, string units, string description, CaseVariable variable)
        {
            Tag = tag;
            Units = units;
            Description = description;
            Variable = variable;
        }

        public string Tag { get; private set; }

        public string Units { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// 1 for a calculated entry, 3 for one that can be changed (as the driver numbers them).
        /// </summary>
        public int accessMode
        {
            get { return Variable.CanModify ? 3 : 1; }
        }

        public CaseVariable Variable { get; private set; }
    }

    public class CaseVariable
    {
        private double _Value;

        internal CaseVariable(bool canModify, double value)
        {
            CanModify = canModify;
            _Value = value;
        }

        public bool CanModify { get; private set; }

        public double Value
        {
            get { return _Value; }
            set
            {
                if (!CanModify) throw new InvalidOperationException("The entry is calculated and cannot be changed.");
                _Value = value;
            }
        }
    }

    public class Solver
    {
        public Solver()
        {
            Integrator = new Integrator();
        }

        public Integrator Integrator { get; private set; }
    }

    public class Integrator
    {
        private DateTime? _RunningSince;
        private double _Seconds;

        public bool IsRunning
        {
            get { return _RunningSince != null; }
        }

        public double CurrentTime
        {
            get { return _Seconds + (_RunningSince == null ? 0 : (DateTime.Now - _RunningSince.Value).TotalSeconds); }
        }

        public void Run()
        {
            if (_RunningSince == null) _RunningSince = DateTime.Now;
        }

        public void Stop()
        {
            _Seconds = CurrentTime;
            _RunningSince = null;
        }

        public void RunFor(double amount, string units)
        {
            if (units != "seconds") throw new ArgumentException(string.Format("Unknown units '{0}'.", units));
            Stop();
            _Seconds += amount;
        }
    }

    public class Flowsheet
    {
        public Flowsheet()
        {
            Streams = new Collection<Stream>("stream");
        }

        public Collection<Stream> Streams { get; private set; }
    }

    /// <summary>
    /// A stream and the operations attached to it; its name is read as "name".
    /// </summary>
    public class Stream
    {
        internal Stream(string name, IEnumerable<string> attachedOperations)
        {
            this.name = name;
            AttachedOpers = new Collection<string>("operation");
            foreach (var operation in attachedOperations) AttachedOpers.GetOrAdd(operation, () => operation);
        }

        public string name { get; private set; }

        public Collection<string> AttachedOpers { get; private set; }
    }
}
