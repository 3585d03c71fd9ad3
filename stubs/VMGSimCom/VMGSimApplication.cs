// Stand-in for the automation objects of the simulator that CommunicationVMGSim reaches by the
// ProgID "VMGApp.VMGSim" (late-bound through Invocation). Its engine holds the object properties
// set with eval("/Object.Property = value"). A case or snapshot file holds such assignments, one a
// line; Recall and "/Snapshots.Dyn_Recall" apply a file's lines, "/Snapshots.Dyn_SaveAs" writes all
// properties to a file. The simulator's values are those of the OPC DA servers on this machine
// (the OPCDA.NET stand-in's items, host "localhost"): a snapshot keeps them under its file's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using OPCDA.NET;

namespace VMGSimCom
{
    [ProgId("VMGApp.VMGSim")]
    public class VMGSimApplication
    {
        public VMGSimApplication()
        {
            MainEngine = new Engine();
        }

        public bool Visible { get; set; }

        public Engine MainEngine { get; private set; }

        /// <summary>
        /// Opens a case; null when the file does not exist.
        /// </summary>
        public object Recall(string path)
        {
            if (!File.Exists(path)) return null;
            MainEngine.Apply(path);
            return path;
        }

        public void ShutDown()
        {
            MainEngine.Properties.Clear();
        }
    }

    public class Engine
    {
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> _Values = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        internal void Apply(string path)
        {
            foreach (var line in File.ReadAllLines(path)) Assign(line);
        }

        private bool Assign(string line)
        {
            int eq = line.IndexOf('=');
            if (!line.StartsWith("/") || eq < 0) return false;
            Properties[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            return true;
        }

        public object eval(string expression)
        {
            lock (Properties)
            {
                if (!Assign(expression)) throw new ArgumentException(string.Format("Not an assignment: '{0}'.", expression));
                string name = expression.Split('=')[0].Trim();
                string path = Properties[name];
                if (string.Equals(name, "/Snapshots.Dyn_SaveAs", StringComparison.OrdinalIgnoreCase))
                {
                    File.WriteAllLines(path, Properties.Where(p => !p.Key.StartsWith("/Snapshots.", StringComparison.OrdinalIgnoreCase)).Select(p => p.Key + " = " + p.Value));
                    _Values[Path.GetFullPath(path)] = OpcServer.SaveHost("localhost");
                }
                else if (string.Equals(name, "/Snapshots.Dyn_Recall", StringComparison.OrdinalIgnoreCase))
                {
                    Apply(path);
                    Dictionary<string, Dictionary<string, object>> values;
                    if (_Values.TryGetValue(Path.GetFullPath(path), out values)) OpcServer.Restore(values);
                }
                return path;
            }
        }
    }
}
