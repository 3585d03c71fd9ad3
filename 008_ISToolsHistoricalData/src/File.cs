using IS.Helper;

namespace IS.Tools.HistoricalData
{
	/// <summary>
	/// A leaf entry in the tree. Path is what LoadChart opens when the entry is selected.
	/// </summary>
	public class File:Base
	{
		#region Fields
		private string _Name;
		private string _Path;
		#endregion

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (_Name != value)
				{
					_Name = value;
					this.OnChange("Name");
				}
			}
		}

		/// <summary>
		/// Gets or sets the path.
		/// </summary>
		/// <value>The path.</value>
		public string Path
		{
			get
			{
				return _Path;
			}
			set
			{
				// Notifies only on a real change, so re-assigning the same path raises no event.
				if (_Path != value)
				{
					_Path = value;
					this.OnChange("Path");
				}
			}
		}
	}
}
