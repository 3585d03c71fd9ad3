// Stand-in for the automation objects of the simulator that CommunicationVMGSim reaches by the
// ProgID "VMGApp.VMGSim" (late-bound through iNvOkAtIoN). Its engine holds the object properties
// set with eval("/Object.Property = value"). A case or snapshot file holds such assignments, one a
// line; Recall and "/Snapshots.Dyn_Recall" apply a file's lines, "/Snapshots.Dyn_SaveAs" writes all
// properties to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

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
                }
                else if (string.Equals(name, "/Snapshots.Dyn_Recall", StringComparison.OrdinalIgnoreCase))
                {
                    Apply(path);
                }
                return path;
            }
        }
    }
}
