using IS.Helper;

namespace IS.Tools.HistoricalData
{
    /// <summary>
    /// Root folders of the historical data tree.
    /// </summary>
    public class Folders : ThreadSafeCollection<Folder>
    {
        /// <summary>
        /// Adds the new.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>IS.Tools.HistoricalData.Folder.</returns>
        public Folder AddNew(string name)
        {
            // Names are not checked for duplicates, so two root folders can share a name.
            Folder fld = new Folder() { Name = name };
            this.Add(fld);
            return fld;
        }

    }
}
