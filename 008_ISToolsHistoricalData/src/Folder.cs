/*
 * Folder is one node of a tree: the base collection holds its child folders, and the separate
 * Files collection holds its files. AddNewFolder and AddNewFile build a named child, append it to
 * the matching collection and return it. The Name and Files setters call OnChange with the
 * property name, and only when the value really changes.
 */
using IS.Helper;

namespace IS.Tools.HistoricalData
{
	public class Folder : ThreadSafeCollection<Folder>
	{
		public Folder()
			: base()
		{
			// Files is created here, so AddNewFile can append at once on any new folder unless
			// Files is later set to null.
			this.Files = new ThreadSafeCollection<File>();
		}

		#region Fields
		private string _Name;
		private ThreadSafeCollection<File> _Files;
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
		/// Gets or sets the files.
		/// </summary>
		/// <value>The files.</value>
		public ThreadSafeCollection<File> Files
		{
			get
			{
				return this._Files;
			}
			set
			{
				if (this._Files != value)
				{
					this._Files = value;
					this.OnChange("Files");
				}
			}
		}

		public Folder AddNewFolder(string name)
		{
			Folder fld = new Folder() { Name = name };
			this.Add(fld);
			return fld;
		}

		public File AddNewFile(string name,string path)
		{
			File file = new File() { Name = name, Path = path };
			this.Files.Add(file);
			return file;
		}
	}
}
