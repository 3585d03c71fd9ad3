/*
 * Records the values of the historified variables to one text file per tag, on a timer driven by a
 * single-worker job pool. Turning Historify on for the first time creates the pool and its
 * repeating job. Each run calls Record and sets the next wait from HistoricalDataRecordEvery.
 * Turning it off keeps the job running, but Record then returns at once. Dispose disposes the
 * pool.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// While Historify is on, appends the value of every variable marked Historify, every
    /// HistoricalDataRecordEvery ms, to its file
    /// SessionInformationFolderPath\HistoricalData\&lt;communication&gt;\&lt;tag name&gt;.txt (the name the
    /// history viewer lists it under):
    /// header lines "0:id" .. "9:high limit", then one "100:yyyyMMddHHmmssffff,value" per point.
    /// </summary>
    public class HistoricalDataManager : Base
    {
        private readonly CommunicationBase _Communication;
        private JobPool _Worker;

        public HistoricalDataManager(CommunicationBase communication)
        {
            _Communication = communication;
        }

        private bool _Historify;
        public bool Historify
        {
            get { return _Historify; }
            set
            {
                if (_Historify == value) return;
                _Historify = value;
                // The worker is created only once; after that, switching on or off only flips the
                // flag Record checks.
                if (value && _Worker == null)
                {
                    _Worker = new JobPool("Historical data " + _Communication.Name, 1);
                    _Worker.StartBackgroundJob("Historical data recorder", HistoricalDataRecordEvery, e =>
                    {
                        Record();
                        // Re-read on every run, so a new interval applies from the next recording.
                        e.NextInterval = HistoricalDataRecordEvery;
                    });
                }
                OnChange("Historify");
            }
        }

        private int _HistoricalDataRecordEvery = 1000;
        public int HistoricalDataRecordEvery
        {
            get { return _HistoricalDataRecordEvery; }
            set
            {
                if (_HistoricalDataRecordEvery == value) return;
                _HistoricalDataRecordEvery = value;
                OnChange("HistoricalDataRecordEvery");
            }
        }

        public string FolderPath
        {
            // A communication with no name is filed under "unknown".
            get { return Path.Combine(ApplicationSessionInformation.SessionInformationFolderPath, "HistoricalData", (_Communication.Name ?? "unknown").MakePathSafe()); }
        }

        /// <summary>
        /// Appends one point per historified variable whose value is a number.
        /// </summary>
        public void Record()
        {
            var variables = _Communication.Variables;
            if (!Historify || variables == null) return;

            // One timestamp for the whole pass, in invariant culture and down to ten-thousandths
            // of a second, so the points of one pass line up across files.
            string time = DateTime.Now.ToString("yyyyMMddHHmmssffff", CultureInfo.InvariantCulture);
            // Creates the folder if it does not exist yet, so a first run or a deleted folder
            // still works.
            Directory.CreateDirectory(FolderPath);
            foreach (var v in variables.Where(x => x.Historify))
            {
                double value = v.Value.ConvertTo<double>();
                // Values that do not convert to a number, which come back as NaN, are skipped
                // without writing anything.
                if (double.IsNaN(value)) continue;

                string file = Path.Combine(FolderPath, v.Name.MakePathSafe() + ".txt");
                bool isNew = !File.Exists(file);
                using (StreamWriter sw = new StreamWriter(file, true))
                {
                    // The header is written only when the file is created, so later points are
                    // simply appended.
                    if (isNew)
                    {
                        sw.WriteLine("0:{0}", v.ID);
                        sw.WriteLine("1:{0}", v.Name);
                        sw.WriteLine("2:{0}", v.PAR1);
                        sw.WriteLine("3:{0}", v.PAR2);
                        sw.WriteLine("4:{0}", v.HysysVar);
                        sw.WriteLine("5:{0}", v.HysysVarType);
                        sw.WriteLine("6:{0}", v.HysysVarUnit);
                        sw.WriteLine("7:{0}", v.IsConstant);
                        sw.WriteLine("8:{0}", v.LowLimit);
                        sw.WriteLine("9:{0}", v.HighLimit);
                    }
                    // Invariant culture keeps the decimal point a period, since a comma separates
                    // time and value.
                    sw.WriteLine("100:{0},{1}", time, value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public override void Dispose()
        {
            if (_Worker != null) _Worker.Dispose();
            _Worker = null;
        }
    }
}
