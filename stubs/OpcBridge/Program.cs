// Stand-in for the bridge service programs DANSrvNet4.exe / uaPLUS.Net4.exe: serves an ItemStore
// and lets the user act as an OPC client from the console.
using System;
using System.Diagnostics;
using System.Globalization;

namespace OpcBridge
{
    public static class Program
    {
        /// <summary>
        /// Args: [address]. Default net.pipe://localhost/DAServerAccess, or .../UAServerAccess when
        /// the program runs as uaPLUS.Net4. Input: "name=value" writes an item, "list" shows all, empty line quits.
        /// </summary>
        public static void Main(string[] args)
        {
            bool ua = Process.GetCurrentProcess().ProcessName.StartsWith("uaPLUS", StringComparison.OrdinalIgnoreCase);
            string address = args.Length > 0 ? args[0] : "net.pipe://localhost/" + (ua ? "UAServerAccess" : "DAServerAccess");
            var store = new ItemStore();
            using (var host = store.Open(address))
            {
                Console.WriteLine("Serving {0}", address);
                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    if (line == "list")
                    {
                        foreach (var item in store.ReadAll())
                            Console.WriteLine("{0} = {1} (access {2}, quality {3})", item.ID, item.Value, item.Access, item.Quality);
                        continue;
                    }
                    string[] parts = line.Split(new[] { '=' }, 2);
                    double value;
                    bool ok = parts.Length == 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value) && store.Write(parts[0].Trim(), value);
                    Console.WriteLine(ok ? "written" : "refused");
                }
            }
        }
    }
}
