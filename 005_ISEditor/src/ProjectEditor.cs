/*
 * Editor version of a project. It installs editor collection types and copies the case and alarm
 * sound files the user picks into the project's temporary folders, recording their names in
 * Globals. Each setter clears the previous choice first. It then returns early when the new path
 * does not exist, which leaves the matching Globals value null.
 */
using System;
using System.Linq;
using IS.Core;
using System.IO;

namespace IS.Editor
{
	public class ProjectEditor : Project
	{
		public ProjectEditor()
			: base()
		{
			Tags = new TagsEditor();
			SimStreams = new EditorStreams();
			Alarms = new AlarmsEditor(this);
			Synchros = new SynchrosEditor(this);
		}


		public void SetNewCaseFile(string path)
		{
			if (!String.IsNullOrEmpty(TempFolderPath) && Directory.Exists(TempFolderPath))
			{
				// Only files with these simulator case extensions are removed, compared
				// case-insensitively (so .HSC matches too); other files in the temp folder stay.
				foreach (string f in Directory.GetFiles(TempFolderPath))
				{
					string extension = new FileInfo(f).Extension.ToLower();
					if (extension == ".hsc" || extension == ".usc" || extension == ".vmg" || extension == ".acmf" || extension == ".dynf")
						File.Delete(f);
				}
			}

			Globals.CasePath = null;
			Globals.CaseName = null;

			if (!File.Exists(path))
				return;

			FileInfo info = new FileInfo(path);

			// Stored with ampersands escaped, so a folder named R&D is recorded as R&amp;D; the
			// copy below still uses the unescaped file name.
			Globals.CasePath = ReplaceSpecialCharacter(info.DirectoryName);
			Globals.CaseName = ReplaceSpecialCharacter(info.Name);

			if (!String.IsNullOrEmpty(TempFolderPath) && Directory.Exists(TempFolderPath))
				File.Copy(path, System.IO.Path.Combine(TempFolderPath, info.Name), true);
		}
		public void SetNewAlarmFileCritical(string path)
		{
			string alarmFoldercritical = System.IO.Path.Combine(TempFolderAlarmsPath, "critical");
			if (!String.IsNullOrEmpty(alarmFoldercritical) && Directory.Exists(alarmFoldercritical))
				Directory.Delete(alarmFoldercritical, true);


			Globals.AlarmSoundFileCritical = null;

			if (!File.Exists(path))
				return;

			FileInfo info = new FileInfo(path);
			Globals.AlarmSoundFileCritical = info.Name;

			if (!Directory.Exists(alarmFoldercritical))
				Directory.CreateDirectory(alarmFoldercritical);

			// Copying without overwrite works here because the folder was deleted above and starts
			// empty.
			File.Copy(path, System.IO.Path.Combine(alarmFoldercritical, info.Name));
		}
		public void SetNewAlarmFileWarning(string path)
		{
			string alarmFolderwarning = System.IO.Path.Combine(TempFolderAlarmsPath, "warning");
			if (!String.IsNullOrEmpty(alarmFolderwarning) && Directory.Exists(alarmFolderwarning))
				Directory.Delete(alarmFolderwarning, true);

			Globals.AlarmSoundFileWarning = null;

			if (!File.Exists(path))
				return;

			FileInfo info = new FileInfo(path);
			Globals.AlarmSoundFileWarning = info.Name;

			if (!Directory.Exists(alarmFolderwarning))
				Directory.CreateDirectory(alarmFolderwarning);

			File.Copy(path, System.IO.Path.Combine(alarmFolderwarning, info.Name));
		}
		private string ReplaceSpecialCharacter(string path)
		{
			if (!string.IsNullOrEmpty(path) && path.Contains("&"))
			{
				path = path.Replace("&", "&amp;");
			}
			return path;
		}
	}
}
