// Stand-in for the automation objects of the simulator that CommunicationHysys reaches by the
// ProgID "HYSYS.Application.NewInstance" (late-bound). A case is a text file, one line per data
// table entry: table, name, can-modify (True/False), value (tab-separated); other lines are
// skipped. The integrator keeps the simulated time in seconds.
using System;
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

        internal SimulationCase(SimulationCases cases, string path)
        {
            _Cases = cases;
            DataTables = new Collection<DataTable>("data table");
            Solver = new Solver();
            foreach (var fields in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                bool canModify;
                double value;
                if (fields.Length != 4 || !bool.TryParse(fields[2], out canModify) || !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) continue;
                DataTables.GetOrAdd(fields[0], () => new DataTable()).VarDefinitions
                    .GetOrAdd(fields[1], () => new VarDefinition(new CaseVariable(canModify, value)));
            }
        }

        public Collection<DataTable> DataTables { get; private set; }

        public Solver Solver { get; private set; }

        public void Close(bool save)
        {
            _Cases.Cases.Remove(this);
        }
    }

    /// <summary>
    /// Items by name; an unknown name is an error, as in the program.
    /// </summary>
    public class Collection<T>
    {
        private readonly string _Kind;
        internal readonly Dictionary<string, T> Items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal Collection(string kind)
        {
            _Kind = kind;
        }

        internal T GetOrAdd(string name, Func<T> create)
        {
            T item;
            if (!Items.TryGetValue(name, out item)) Items.Add(name, item = create());
            return item;
        }

        public T Item(string name)
        {
            T item;
            if (name == null || !Items.TryGetValue(name, out item)) throw new ArgumentException(string.Format("No {0} '{1}'.", _Kind, name));
            return item;
        }
    }

    public class DataTable
    {
        public DataTable()
        {
            VarDefinitions = new Collection<VarDefinition>("entry");
        }

        public Collection<VarDefinition> VarDefinitions { get; private set; }
    }

    public class VarDefinition
    {
        internal VarDefinition(CaseVariable variable)
        {
            Variable = variable;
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
}
