/*
 * Editor synchros add two flags that raise change notifications. On every item property change,
 * SynchrosEditor makes sure the project's communications temp folder exists. On a Delete change it
 * also removes each synchro flagged for deletion, together with its file in that folder. It then
 * re-raises the change name on the collection.
 */
using IS.Core;
using IS.Helper;
using System.Linq;

namespace IS.Editor
{
	public class SynchroEditor : Synchro
	{
		#region parameters
		#region _OpenFileDialog
		private bool _OpenFileDialog;
		public bool OpenFileDialog
		{
			get { return _OpenFileDialog; }
			set
			{
				if (_OpenFileDialog == value)
					return;
				_OpenFileDialog = value;
				OnChange("OpenFileDialog");
			}
		}
		#endregion

		#region _editProjectCase
		private bool _editProjectCase;
		public bool EditProjectCase
		{
			get { return _editProjectCase; }
			set
			{
				if (_editProjectCase == value)
					return;
				_editProjectCase = value;
				OnChange("EditProjectCase");
			}
		}
		#endregion
		#endregion
	}

	public class SynchrosEditor : Synchros
	{
		Project _Project;
		public SynchrosEditor(Project project)
		{
			_Project = project;
		}

		public override Synchro CreateNewSynchro()
		{
			return new SynchroEditor();
		}

		protected override void synchro_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!System.IO.Directory.Exists(_Project.TempFolderCommunicationsPath))
				System.IO.Directory.CreateDirectory(_Project.TempFolderCommunicationsPath);

			if (e.PropertyName == "Delete")
			{
				// Iterates over a copy because Remove changes the collection during the loop.
				foreach (Synchro s in this.ToList())
				{
					if (s.Delete)
					{
						if (!string.IsNullOrEmpty(s.Path))
						{
							// s.Path is taken relative to the communications temp folder.
							string file = System.IO.Path.Combine(_Project.TempFolderCommunicationsPath, s.Path);
							if (System.IO.File.Exists(file))
								System.IO.File.Delete(file);
						}

						Remove(s);
					}
				}
			}

			OnChange(e.PropertyName);
		}

		public override void Dispose()
		{
			base.Dispose();
			// Drops the project reference after the base cleanup.
			_Project = null;
		}
	}

}
