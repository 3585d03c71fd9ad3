/*
 * Chooses the editor item the property grid shows for a property of a given type. For
 * project-bound types it replaces the base grid's item with combo boxes or face-plate editors
 * filled from the bound Project and Screens. Project lists are read once per call. When Project is
 * null, each project-bound type gets no editor at all, while the two enum types still get combo
 * boxes. Custom face plates get an item that is built up by the dependency-injection container and
 * subscribed to the event aggregator before it is returned.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AspenTech.AspenOperatorTraining.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace IS.Controls
{
    public class ISEditorPropertyGrid : ISPropertyGrid
    {
        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register("Project", typeof(IS.Core.Project), typeof(ISEditorPropertyGrid), new UIPropertyMetadata(null));
        /// <summary>
        /// Supplies the choices for ISScreen properties; it is read at each GetPropertyItem call,
        /// so each editor reflects the collection at that moment.
        /// </summary>
        public static readonly DependencyProperty ScreensProperty = DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISEditorPropertyGrid), new UIPropertyMetadata(null));



        /// <summary>
        /// Gets or sets dependency injection container.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Filled by the container through the Dependency attribute; GetPropertyItem here does not
        /// read it.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public IS.Core.Project Project
        {
            get { return (IS.Core.Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
            set { SetValue(ScreensProperty, value); }
        }

        /// <summary>
        /// The id only reaches custom face-plate items, where it pairs returned edit results with
        /// the right item. Returning null means the property gets no editor.
        /// </summary>
        protected override ISPropertyGridItemBase GetPropertyItem(Type type, Guid id)
        {
            bool nullProject = this.Project == null;
            Tags tags = null;
            Alarms alarms = null;
            Curves trends = null;

            // A new Curves list merges trends and then maps, so curve combo boxes offer both
            // kinds; for example, 2 trends and 3 maps give 5 entries.
            if (!nullProject)
            {
                tags = this.Project.Tags;
                alarms = this.Project.Alarms;
                trends = new Core.Curves(Project);
                trends.AddRange(this.Project.Trends);
                trends.AddRange(this.Project.Maps);  
            }

            // The base item is the fallback for types not matched below, and every matched branch
            // replaces it. For Brush it is kept and cast to ISPropertyGridItemBrush to set the
            // images folder when a project exists.
            ISPropertyGridItemBase pgi = base.GetPropertyItem(type, id);
         

            if (type == typeof(Tag))
            {
                // Tag, alarm, face-plate and table types need project data, so with no project
                // they get no editor.
                if (nullProject) { return null; }

                pgi = new ISPropertyGridItemComboBoxDeletableTag();
                (pgi as ISPropertyGridItemComboBoxDeletableTag).Items = tags;
            }
            else if (type == typeof(Alarm))
            {
                if (nullProject) { return null; }                     

                pgi = new ISPropertyGridItemComboBoxDeletableAlarm();
                (pgi as ISPropertyGridItemComboBoxDeletableAlarm).Items = alarms;
            }
            else if (type == typeof(Curve))
            {
                if (nullProject) { return null; }

                IEnumerable<IS.Core.Curve> curves = null;
                if (trends != null)
                {
                    // The query is deferred, so the sort by Name runs when the combo box
                    // enumerates it, over the Curves list merged at the start of this call.
                    curves = from curve in trends
                             orderby curve.Name
                             select curve;
                }

                pgi = new ISPropertyGridItemComboBox();
                (pgi as ISPropertyGridItemComboBox).Items = curves;
            }
            else if (type == typeof(ISScreen))
            {
                if (nullProject) { return null; }

                ObservableCollection<ISScreen> screens = null;
                if (this.Screens != null)
                {
                    // Screens are copied into a new collection sorted by ScreenName, so later
                    // additions to Screens do not show in this item. If Screens is null, Items
                    // stays null.
                    screens = new ObservableCollection<ISScreen>(from screen in this.Screens
                                                                 orderby screen.ScreenName
                                                                 select screen);
                }

                pgi = new ISPropertyGridItemComboBox();
                (pgi as ISPropertyGridItemComboBox).Items = screens;
                // Makes the combo box show each screen's ScreenName instead of the object's
                // ToString.
                pgi.DisplayMemberPath = "ScreenName";
            }
            else if (type == typeof(ActionButtonTypes))
            {
                // Enum choices need no project, so this branch works with Project null;
                // Enum.GetValues lists values in order of their underlying numbers.
                pgi = new ISPropertyGridItemComboBox();
                (pgi as ISPropertyGridItemComboBox).Items = Enum.GetValues(typeof(ActionButtonTypes));
            }
            else if (type == typeof(ActionArrowTypes))
            {
                pgi = new ISPropertyGridItemComboBox();
                (pgi as ISPropertyGridItemComboBox).Items = Enum.GetValues(typeof(ActionArrowTypes));
            }
            else if (type == typeof(FacePlate_Controller))
            {
                if (nullProject) { return null; }

                pgi = new ISPropertyGridItemFacePlateController();
                (pgi as ISPropertyGridItemFacePlateController).Tags = tags;
            }
            else if (type == typeof(FacePlate_Valve))
            {
                if (nullProject) { return null; }

                pgi = new ISPropertyGridItemFacePlateValve();
                (pgi as ISPropertyGridItemFacePlateValve).Tags = tags;
            }
            else if (type == typeof(FacePlate_Custom))
            {
                if (nullProject) { return null; }

                // BuildUp must run before SubscribeEvents, because it fills the EventAggregator
                // and SubscribeEvents returns without subscribing while that is null. The item is
                // returned directly and the base item is dropped.
                ISPropertyGridItemCustomFacePlate item = new ISPropertyGridItemCustomFacePlate { Project = Project, ID = id };
                UnityContainer.BuildUp(item);
                item.Tags = tags;
                item.SubscribeEvents();

                return item;
            }
            else if (type == typeof(ISTableColumns))
            {
                if (nullProject) { return null; }

                pgi = new ISPropertyGridItemFacePlateColumnsEditor();
                (pgi as ISPropertyGridItemFacePlateColumnsEditor).Tags = tags;
            }
            else if (type == typeof(ISTableRows))
            {
                if (nullProject) { return null; }

                pgi = new ISPropertyGridItemFacePlateRowsEditor();
                (pgi as ISPropertyGridItemFacePlateRowsEditor).Tags = tags;
            }
            else if (type == typeof(Brush) && this.Project != null)
            {
                (pgi as ISPropertyGridItemBrush).ImagesPath = Project.TempFolderImagesPath;
            }

            return pgi;
        }
    }
}
