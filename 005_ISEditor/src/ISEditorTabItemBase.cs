/*
 * A tab item base that stores the project as a dependency property and logs info messages. It
 * hides the open-new-window button when constructed, and its tabs can be renamed unless CanRename
 * is switched off.
 */
using AOTInjection	= IS.Helper.Injection;
using IS.Core;
using IS.Helper;
using System.Windows;
using System.Windows.Controls;
using IS.Controls;

namespace IS.Editor
{
	public class ISEditorTabItemBase : ISTabItem
	{
		public ISEditorTabItemBase(Project project)
		{
			Project					= project;
			IsOpenNewWindowButtonVisible = false;
		}

		#region Dependency Properties

		public Project Project
		{
			get { return (Project)GetValue(ProjectProperty); }
			set { SetValue(ProjectProperty, value); }
		}

		/// <summary>
		/// Defaults to true through its property metadata, so subclasses must set it to false to
		/// block renaming.
		/// </summary>
		public bool CanRename
		{
			get { return (bool)GetValue(CanRenameProperty); }
			set { SetValue(CanRenameProperty, value); }
		}

		public static readonly DependencyProperty ProjectProperty =
			DependencyProperty.Register("Project", typeof(Project), typeof(ISEditorTabItemBase), new UIPropertyMetadata(null));

		public static readonly DependencyProperty CanRenameProperty =
			DependencyProperty.Register("CanRename", typeof(bool), typeof(ISEditorTabItemBase), new UIPropertyMetadata(true));

		#endregion

		/// <summary>
		/// Logs info message.
		/// </summary>
		/// <param name="message">Message.</param>
		public void Trace(string message)
		{
			Logs.CurrentLog.AddNew(message, LogType.Info);
		}
	}
}
