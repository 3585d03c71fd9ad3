using System.Collections.ObjectModel;
using System.Linq;

namespace IS.Helper
{
    /// <summary>
    /// Files recently opened, the newest first; a file opened again moves to the top.
    /// </summary>
    public class History
    {
        private readonly ObservableCollection<HistoryObj> _Files = new ObservableCollection<HistoryObj>();

        public ObservableCollection<HistoryObj> Files
        {
            get { return _Files; }
        }

        public void AddFile(HistoryObj file)
        {
            foreach (var same in _Files.Where(f => string.Equals(f.Path, file.Path, System.StringComparison.OrdinalIgnoreCase) && f.Type == file.Type).ToList())
            {
                _Files.Remove(same);
            }
            _Files.Insert(0, file);
        }
    }
}
