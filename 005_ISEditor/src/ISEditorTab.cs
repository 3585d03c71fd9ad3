/*
 * A WPF tab control that builds an editor's tabs for a project and keeps three shared collections
 * in step: CanvasTabs, Screens and the control's Items. Initialise chooses the tab set by project
 * type. Normal projects get globals, streams (shown only for Hysys), tags, alarms, curves and one
 * canvas. Synchro projects get a single synchros tab built up by the Unity container.
 * OnlyCanvasEditor projects get one canvas that cannot be closed. Load runs Initialise and then
 * replaces the default canvas with those read from a "windows" XML node. Tab selection changes and
 * canvas shape selections are passed on through ShapeSelectionChanged, while export, import and
 * validation calls are handed to the tag, alarm and canvas tabs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Controls;
using IS.Core;
using IS.Helper;
using Unity;
using Microsoft.Win32;
using AOTInjection	= IS.Helper.Injection;
using SelectionChangedEventArgs = IS.Controls.SelectionChangedEventArgs;
using SelectionChangedEventHandler = IS.Controls.SelectionChangedEventHandler;

namespace IS.Editor
{
	public class ISEditorTab : ISTabControl
	{
		/// <summary>
		/// Raised for tab changes in Normal and Synchro projects, for shape selections passed up
		/// from canvases in Normal and OnlyCanvasEditor projects, and from GoToScreenControl.
		/// </summary>
		public event SelectionChangedEventHandler	ShapeSelectionChanged;

		private void NotifySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ShapeSelectionChanged != null)
				ShapeSelectionChanged(sender, e);
		}

		/// <summary>
		/// Prefix that the Traza overloads put on log entries from this control.
		/// </summary>
		private readonly String 	module_name											= "<Editor>";

		public ISEditorTab()
		{
		}

		/// <summary>
		/// Filled by Unity property injection; Initialise needs it only for Synchro projects, to
		/// build up the synchros tab.
		/// </summary>
		[Dependency]
		public IUnityContainer UnityContainer { get; set; }

		#region Dependency Properties

		public ProjectEditor Project
		{
			get { return (ProjectEditor)GetValue(ProjectProperty); }
			set { SetValue(ProjectProperty, value); }
		}

		public IAOTViewModel ViewModel
		{
			get { return (IAOTViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		public ISEditorTabItemGlobals GlobalTab
		{
			get { return (ISEditorTabItemGlobals)GetValue(GlobalTabProperty); }
			set { SetValue(GlobalTabProperty, value); }
		}

		public ISEditorTabItemStreams NewStreamTab
		{
			get { return (ISEditorTabItemStreams)GetValue(NewStreamTabProperty); }
			set { SetValue(NewStreamTabProperty, value); }
		}

		public ISEditorTabItemTags NewTagTab
		{
			get { return (ISEditorTabItemTags)GetValue(NewTagTabProperty); }
			set { SetValue(NewTagTabProperty, value); }
		}

		public ISEditorTabItemAlarms NewAlarmTab
		{
			get { return (ISEditorTabItemAlarms)GetValue(NewAlarmTabProperty); }
			set { SetValue(NewAlarmTabProperty, value); }
		}

		public ISEditorTabItemCurves NewCurveTab
		{
			get { return (ISEditorTabItemCurves)GetValue(NewCurveTabProperty); }
			set { SetValue(NewCurveTabProperty, value); }
		}

		/// <summary>
		/// Canvas tabs in the order they were created; Load_Windows relies on this order matching
		/// the XML child order. Stays null until Initialise runs for a Normal or OnlyCanvasEditor
		/// project.
		/// </summary>
		public List<ISEditorTabItemCanvas> CanvasTabs
		{
			get { return (List<ISEditorTabItemCanvas>)GetValue(CanvasTabsProperty); }
			set { SetValue(CanvasTabsProperty, value); }
		}

		public static readonly DependencyProperty ProjectProperty =
			DependencyProperty.Register("Project", typeof(ProjectEditor), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(ISEditorTab), new PropertyMetadata(null));

		public static readonly DependencyProperty GlobalTabProperty =
			DependencyProperty.Register("GlobalTab", typeof(ISEditorTabItemGlobals), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty NewStreamTabProperty =
			DependencyProperty.Register("NewStreamTab", typeof(ISEditorTabItemStreams), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty NewTagTabProperty =
			DependencyProperty.Register("NewTagTab", typeof(ISEditorTabItemTags), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty NewAlarmTabProperty =
			DependencyProperty.Register("NewAlarmTab", typeof(ISEditorTabItemAlarms), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty NewCurveTabProperty =
			DependencyProperty.Register("NewCurveTab", typeof(ISEditorTabItemCurves), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public static readonly DependencyProperty CanvasTabsProperty =
			DependencyProperty.Register("CanvasTabs", typeof(List<ISEditorTabItemCanvas>), typeof(ISEditorTab), new UIPropertyMetadata(null));

		/// <summary>
		/// One ISScreen per canvas tab, matched by canvas ID; the same collection is handed to the
		/// stream and alarm tabs and to each loaded canvas.
		/// </summary>
		public static readonly DependencyProperty ScreensProperty =
			DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public ObservableCollection<ISScreen> Screens
		{
			get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
			set { SetValue(ScreensProperty, value); }
		}

		public static readonly DependencyProperty SynchrosTabProperty =
			DependencyProperty.Register("SynchrosTab", typeof(ISEditorTabItemSynchros), typeof(ISEditorTab), new UIPropertyMetadata(null));

		public ISEditorTabItemSynchros SynchrosTab
		{
			get { return (ISEditorTabItemSynchros)GetValue(SynchrosTabProperty); }
			set { SetValue(SynchrosTabProperty, value); }
		}

		#endregion

		/// <summary>
		/// Builds a new ProjectEditor of the given type with the configured default OPC address.
		/// Initialise keeps a Project that is already set, so in that case this new editor goes
		/// unused.
		/// </summary>
		public void Initialise(IAOTViewModel vm, ProjectTypes projectType)
		{
			ProjectEditor editor					= new ProjectEditor { ProjectType = projectType };

			editor.Globals.OPCIPAddress				= ConfigurationData.CurrentConfiguration.DefaultIPAddress;

			Initialise(vm, editor);
		}

		/// <summary>
		/// Compares version strings as plain text, so "1.2" and "1.2.0" are logged as different; a
		/// missing project version logs a warning instead.
		/// </summary>
		public void CheckVersion()
        {
			String v = ApplicationSessionInformation.ApplicationVersion.ToString();

			if (Project.ProjectVersion == null)
            {
				Logs.CurrentLog.AddNew("Project version unknown (Application version " + v + ").", LogType.Warning);

				return;
			}

			if (Project.ProjectVersion.Equals(v) == false)
            {
				Logs.CurrentLog.AddNew("Project version " + Project.ProjectVersion + " different than application version " + v + ".", LogType.Info);
			}
		}

		/// <summary>
		/// The argument is used only when Project is still null. Any exception, including
		/// NotImplementedException for an unknown project type, is written out and swallowed, which
		/// can leave the control partly built.
		/// </summary>
		public void Initialise(IAOTViewModel vm, ProjectEditor project)
		{
			try
			{
				if (Project == null)
					Project = project;

				ViewModel = vm;

				Background = Brushes.Transparent;

				if (Project.ProjectType == ProjectTypes.Normal)
				{
					// Created before the stream and alarm tabs so that they share the collection
					// AddCanvasTab fills later.
					Screens			= new ObservableCollection<ISScreen>();

					GlobalTab = new ISEditorTabItemGlobals(Project);
					Items.Add(GlobalTab);

					NewStreamTab = new ISEditorTabItemStreams(Project, Screens);

					// The stream tab is always created so that other code can use it, but it is
					// only shown for Hysys connections.
					if (Project.Globals.ConnectionType == ConnectionTypes.Hysys)
					{
						Items.Add(NewStreamTab);
					}

					NewTagTab = new ISEditorTabItemTags(Project);
					Items.Add(NewTagTab);

					NewAlarmTab	= new ISEditorTabItemAlarms(Project, Screens);
					Items.Add(NewAlarmTab);

					NewCurveTab = new ISEditorTabItemCurves(Project);
					Items.Add(NewCurveTab);

					// AddCanvasTab needs both CanvasTabs and Screens to be non-null.
					CanvasTabs	= new List<ISEditorTabItemCanvas>();
					AddCanvasTab();
				}
				else if (Project.ProjectType == ProjectTypes.Synchro)
				{
					SynchrosTab	= new ISEditorTabItemSynchros(Project);
					// Throws if UnityContainer was never injected; the catch below absorbs the
					// exception.
					UnityContainer.BuildUp(SynchrosTab);
					Items.Add(SynchrosTab);
				}
				else if (Project.ProjectType == ProjectTypes.OnlyCanvasEditor)
				{
					Screens = new ObservableCollection<ISScreen>();
					CanvasTabs = new List<ISEditorTabItemCanvas>();
					ISEditorTabItemCanvas canvasTab = AddCanvasTab();
					// The only canvas in this mode must stay open.
					canvasTab.IsCloseButtonVisible = false;
				}
				else
					throw new NotImplementedException();
			}
			catch(Exception ex)
			{
				AOTInjection.WriteLine(ex);
			}
		}

		private void Trace(string message)
        {
			Logs.CurrentLog.AddNew(message, LogType.Info);
		}

		/// <summary>
		/// Has an effect only in Normal projects; it marks the view model dirty so the new window
		/// is saved.
		/// </summary>
		public void AddNewWindow()
		{
			if (Project.ProjectType == ProjectTypes.Normal)
			{
				AddCanvasTab();

				ViewModel.IsDirty = true;
			}
		}

		/// <summary>
		/// The header is numbered from the current count, so with two canvases the new one is
		/// "Window 3"; after a deletion, numbers can repeat. The tab is added to CanvasTabs,
		/// Screens and Items in that order, and its screen name is bound two-way to the tab header
		/// so renaming either renames both.
		/// </summary>
		private ISEditorTabItemCanvas AddCanvasTab(Guid canvasID = default(Guid))
		{
			ISEditorTabItemCanvas ct = new ISEditorTabItemCanvas(Project)
			{
				Header = string.Format("Window {0}", CanvasTabs.Count + 1)
			};

			// A non-empty ID, as read from a saved file, replaces the generated one so that saved
			// references to the canvas still resolve.
			if (!Guid.Equals(canvasID, Guid.Empty) && !Guid.Equals(canvasID, ct.ID))
				ct.ID = canvasID;

			ct.SelectionChanged				+= Canvas_SelectionChanged;
			ct.CanvasMainWindowChangedEvent += Ct_CanvasMainWindowChangedEvent;

			CanvasTabs.Add(ct);

			ISScreen screen = new ISScreen(ct.ID);
			screen.SetBinding(ISScreen.ScreenNameProperty, new Binding { Path = new PropertyPath("Header"), Source = ct, Mode = BindingMode.TwoWay });

			Screens.Add(screen);

			Items.Add(ct);

			return ct;
		}

		/// <summary>
		/// Ignores canvases this control does not own; otherwise it removes the tab, its CanvasTabs
		/// entry and its screen, then marks the project dirty.
		/// </summary>
		public void DeleteCanvas(ISEditorTabItemCanvas cnv)
		{
			if (CanvasTabs.Contains(cnv))
			{
				cnv.CanvasMainWindowChangedEvent -= Ct_CanvasMainWindowChangedEvent;

				Items.Remove(cnv);
				CanvasTabs.Remove(cnv);

				// When no screen has the ID, FirstOrDefault gives null and Remove leaves the
				// collection unchanged.
				Screens.Remove(Screens.FirstOrDefault(s => s.ID == cnv.ID));

				ViewModel.IsDirty = true;
			}
		}

		public void Traza(Exception e)
		{
			Logs.CurrentLog.AddNewError(e, module_name);
		}

		public void Traza(string txt, LogType tipo = LogType.Debug)
		{
			// The name is padded to 6 and the text to 8 characters, but "<Editor>" is already 8
			// long, so it gets no padding.
			Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, txt), tipo);
		}

		public void Open(string file)
		{
		}

		/// <summary>
		/// Shows a wait cursor, initialises from the view model's ProjectEditor and, for Normal
		/// projects, clears CanvasSet and reads every child named "windows" (case-insensitive).
		/// Errors are written out, and the cursor is reset in finally whatever happens.
		/// </summary>
		public void Load(IAOTViewModel vm, XmlNode node)
		{
			try
			{
				Mouse.OverrideCursor	= Cursors.Wait;	

				ProjectEditor project	= vm.GetDataObject(string.Empty) as ProjectEditor;

				Initialise(vm, project);

				if (project.ProjectType == ProjectTypes.Normal)
				{
					Project.CanvasSet.Clear();

					foreach (XmlNode n in node.ChildNodes)
					{
						string sNodeName = n.Name.ToLower();

						if (sNodeName == "windows")
							Load_Windows(n);
					}
				}

				// Runs after the canvas tabs and screens are rebuilt; the cast expects every alarm
				// to be an AlarmEditor.
				foreach (var a in Project.Alarms)
                {
					((AlarmEditor)a).SetCurrentScreen();
				}
			}
			catch(Exception ex)
			{
				AOTInjection.WriteLine(ex);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Reads "width;height", for example "800;600" gives 800 by 600; any other part count gives
		/// 0 by 0. double.Parse uses the current culture and throws on text that is not a number.
		/// </summary>
		private Size GetSize(string str)
		{
			Size s = new Size(0, 0);

			string[] size = str.Split(';');

			if (size.Length == 2)
				s = new Size(double.Parse(size[0]), double.Parse(size[1]));

			return s;
		}

		/// <summary>
		/// Expects the single default canvas from Initialise in CanvasTabs[0]. A first pass creates
		/// every canvas with its saved ID so that Screens is complete, and a second pass
		/// deserializes each canvas with that full list.
		/// </summary>
		private void Load_Windows(XmlNode node)
		{
			Trace(AOTResource.MODULE_EDITOR_MESSAGES_LOADING_CANVAS);

			Items.Remove(CanvasTabs[0]);
			CanvasTabs.Clear();
			Screens.Clear();

			DataContext	= ViewModel;

			//Load canvas tabs.
			foreach (XmlNode canvasNode in node.ChildNodes)
			{
				Guid canvasId = Guid.Empty;

				XmlNode idNode	= canvasNode.Attributes.GetNamedItem("ID");

				if (idNode != null)
					canvasId	= new Guid(idNode.Value);

				ISEditorTabItemCanvas ctTab = AddCanvasTab(canvasId);

				Guid temp_id = ctTab.ID;
				ISScreen s = Screens.FirstOrDefault(ss	=> ss.ID == temp_id);

				if (s != null)
					s.ID = ctTab.ID;
			}

			//Deserialize canvas data.
			int i = 0;
			// Both loops walk the same ChildNodes, so i lines up each node with the tab created
			// for it.
			foreach (XmlNode canvasNode in node.ChildNodes)
			{
				ISEditorTabItemCanvas ctTab			= CanvasTabs[i];
				ctTab.Screens	= Screens;
				ctTab.Deserialize(canvasNode);
				i++;
			}
		}

		/// <summary>
		/// Returns the failure key when there is no tag tab, the success key when the export works,
		/// an empty string when ExportToCSV fails, and null on cancel or for non-Normal projects.
		/// </summary>
		public string ExportTags(int exportMode = 0)
		{
			if (Project.ProjectType == ProjectTypes.Normal)
			{
				if (NewTagTab == null)
					return	"MODULE_EDITOR_MESSAGES_EXPORT_TAGS_FAIL";

				SaveFileDialog ds = new SaveFileDialog() {
					CheckFileExists			= false,
					FileName				= "TAGS",
					Filter					= "CSV files (*.csv) | *.csv",
					InitialDirectory		= ApplicationSessionInformation.ProjectsPath
				};

				// ShowDialog returns bool?, so both false and null count as a cancel.
				if (ds.ShowDialog() == true)
				{
					if (NewTagTab.ExportToCSV(ds.FileName, exportMode)	== true)
						return	"MODULE_EDITOR_MESSAGES_EXPORT_TAGS_SUCCESS";
					else
						return	"";
				}
				else
					return	null;
			}

			return null;
		}

		public void ImportTags()
		{
			if (Project.ProjectType == ProjectTypes.Normal)
				if (NewTagTab != null)
					NewTagTab.ImportFromCSV();
		}

		/// <summary>
		/// Follows ExportTags exactly, but for the alarm tab and its result keys.
		/// </summary>
		public string ExportAlarms(int exportMode = 0)
		{
			if (Project.ProjectType == ProjectTypes.Normal)
			{
				if (NewAlarmTab == null)
					return	"MODULE_EDITOR_MESSAGES_EXPORT_ALARMS_FAIL";

				SaveFileDialog ds = new SaveFileDialog() {
					CheckFileExists			= false,
					FileName				= "ALARMS",
					Filter					= "CSV files (*.csv) | *.csv",
					InitialDirectory		= ApplicationSessionInformation.ProjectsPath
				};

				if (ds.ShowDialog() == true)
				{
					if (NewAlarmTab.ExportToCSV(ds.FileName, exportMode) == true)
						return	"MODULE_EDITOR_MESSAGES_EXPORT_ALARMS_SUCCESS";
					else
						return	"";
				}
				else
					return	null;
			}

			return	null;
		}

		public void ImportAlarms()
		{
			if (Project.ProjectType == ProjectTypes.Normal)
				if (NewAlarmTab != null)
					NewAlarmTab.ImportFromCSV();
		}

		/// <summary>
		/// A tag counts as an orphan only if every canvas reports it unused; the search stops at
		/// the first canvas that uses it. With no canvases every tag is an orphan, and a null
		/// CanvasTabs (Synchro) throws and gives an empty list.
		/// </summary>
		public List<Tag> ValidateOrphanTags()
		{
			try
			{
				List<Tag> orphanTags				= new List<Tag>();

				foreach (Tag tag in Project.Tags)
				{
					bool isOrphan = true;

					foreach (ISEditorTabItemCanvas canvasTab in CanvasTabs)
					{
						isOrphan = canvasTab.ValidateOrphanTag(tag);

						if (isOrphan == false)
							break;
					}

					if (isOrphan == true)
						orphanTags.Add(tag);
				}

				if (orphanTags.Count > 0)
					orphanTags								= orphanTags.Distinct().ToList();

				return									orphanTags;
			}
			catch (Exception ex)
			{
				AOTInjection.WriteLine(ex);
				return									new List<Tag>();
			}
		}

		/// <summary>
		/// Collects the orphan controls from every canvas; any exception gives an empty list.
		/// </summary>
		public List<IISCanvasShape> ValidateOrphanControls()
		{
			try
			{
				var shapes							= new List<IISCanvasShape>();

				foreach (var ct in CanvasTabs)
				{
					shapes.AddRange(ct.ValidateOrphanControls());
				}

				return								shapes;
			}
			catch (Exception ex)
			{
				AOTInjection.WriteLine(ex);
				return								new List<IISCanvasShape>();
			}
		}

		public List<Tag> ValidateLowHighLimitTags()
		{
			try
			{
				List<Tag> unValidateTags			= new List<Tag>();

				foreach (Tag tag in Project.Tags)
				{
					// A tag with low 100 and high 50 is reported; equal limits pass.
					if (tag.LowLimit > tag.HighLimit)
						unValidateTags.Add(tag);
				}

				if (unValidateTags.Count > 0)
					unValidateTags					= unValidateTags.Distinct().ToList();

				return								unValidateTags;
			}
			catch (Exception ex)
			{
				AOTInjection.WriteLine(ex);
				return								new List<Tag>();
			}
		}

		/// <summary>
		/// In Normal projects every canvas is reset first. The notification carries the selected
		/// tab as IISCanvasControl, which is null when that tab is not a canvas control.
		/// </summary>
		protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
		{
			base								.OnSelectionChanged(e);

			if (Project.ProjectType == ProjectTypes.Normal)
			{
				if (CanvasTabs != null)
					foreach(var ct in CanvasTabs)
					{
						ct.Reset();
					}

				//Notify selection of canvas/window.
				NotifySelectionChanged(this, new SelectionChangedEventArgs(SelectedItem as IISCanvasControl));
			}
			else if (Project.ProjectType == ProjectTypes.Synchro)
			{
				//Notify selection of canvas/window.
				NotifySelectionChanged(this, new SelectionChangedEventArgs(SelectedItem as IISCanvasControl));
			}
		}

		/// <summary>
		/// Logs the project path, disposes every canvas and then the base control; a null Project
		/// throws here.
		/// </summary>
		public override void Dispose()
		{
			Traza(string.Format("Closing file {0} ...", Project.OriginalZipPath), LogType.Info);

			if (CanvasTabs != null)
				foreach (ISEditorTabItemCanvas item in CanvasTabs)
					item.Dispose();

			base.Dispose();
		}

		/// <summary>
		/// Does nothing for a null or empty screen ID or an empty control ID, or when the matching
		/// canvas tab is collapsed. Otherwise it selects the tab and looks for the shape whose data
		/// item ID matches canvasID; the search ends at the first matching tab, whether or not a
		/// shape is found.
		/// </summary>
		public override void GoToScreenControl(Guid? screen, string canvasID)
		{
			if (screen == null || screen == Guid.Empty || string.IsNullOrEmpty(canvasID))
				return;

			foreach (var item in Items)
			{
				if (item is ISEditorTabItemCanvas canvasTab)
				{
					Guid tabID	= canvasTab.ID;

					if (tabID == screen)
					{
						if (canvasTab.Visibility == Visibility.Collapsed)
							return;

						SelectedItem = item;
						SelectedIndex	= Items.IndexOf(item);

						if (canvasTab._Canvas != null && canvasTab._Canvas.Children != null)
						{
							foreach (object figure in canvasTab._Canvas.Children)
							{
								if (figure is IISCanvasDataItem canvas && canvas.DataItem != null)
								{
									Guid id = canvas.DataItem.ID;

									// Guid.ToString gives lowercase hex, so the case-insensitive
									// compare also matches uppercase input.
									if (id.ToString().Equals(canvasID, StringComparison.InvariantCultureIgnoreCase))
									{

										// Queued at Input priority so that it runs after the
										// current call returns, once the tab switch has been
										// processed.
										Dispatcher.BeginInvoke((System.Action)(() =>
										{
											canvasTab._Canvas.CurrentSelectedShape	= figure as UIElement;
											NotifySelectionChanged(canvasTab, new SelectionChangedEventArgs(figure as IISCanvasControl));
										}),
										System.Windows.Threading.DispatcherPriority.Input);

										return;
									}
								}
							}
						}

						return;
					}
				}
			}
		}

		#region Event Handlers

		/// <summary>
		/// Synchro projects do not pass on canvas shape selections.
		/// </summary>
		private void Canvas_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Project.ProjectType == ProjectTypes.Normal || Project.ProjectType == ProjectTypes.OnlyCanvasEditor)
			{
				NotifySelectionChanged(sender, e);
			}
		}

		/// <summary>
		/// Keeps at most one main window by clearing MainWindow on every canvas except the one
		/// named by e.ID; it never sets that canvas's own flag.
		/// </summary>
		private void Ct_CanvasMainWindowChangedEvent(object sender, ISEditorTabItemCanvas.CanvasMasterWindowChangedEventArgs e)
		{
			if (CanvasTabs == null)
				return;

			foreach (var ct in CanvasTabs)
				if (ct.ID != e.ID)
					ct.MainWindow	= false;
		}

		#endregion
	}
}
