/*
 * Base class for the runtime tab items. It holds the project and the communication object twice:
 * as dependency properties, so bindings can reach them, and as internal fields for code in the
 * same assembly. The constructor sets both copies, shows the new-window button and hides the close
 * button. The title for a detached window is built from the parent tab's title and this item's
 * header.
 */
using System.Windows;
using IS.Communication;
using IS.Controls;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeTabItemBase : ISTabItem
    {
        #region Variables

        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(Project), typeof(ISRuntimeTabItemBase), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommunicationProperty =
            DependencyProperty.Register("Communication", typeof(CommunicationBase), typeof(ISRuntimeTabItemBase), new UIPropertyMetadata(null));

        internal Project _Project;
        internal CommunicationBase _Communication;

        #endregion

        #region Functions

        public ISRuntimeTabItemBase(Project project, CommunicationBase communication)
        {
            this.Project = project;
            _Project = project;
            this.Communication = communication;
            _Communication = communication;
            this.IsOpenNewWindowButtonVisible = true;//define en el tab si tiene nueva ventana o no
            this.IsCloseButtonVisible = false;
        }

        public Project Project
        {
            get { return (Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public CommunicationBase Communication
        {
            get { return (CommunicationBase)GetValue(CommunicationProperty); }
            set { SetValue(CommunicationProperty, value); }
        }
        /// <summary>
        /// The parent must be an ISRuntimeTab; otherwise the cast gives null and reading TabTitle
        /// throws.
        /// </summary>
        public override string GetNewWindowTitle()
        {
            return string.Format("Aspen Operator Training - {0} - {1}", ((this.Parent as ISRuntimeTab).TabTitle),this.Header);
        }

        #endregion

        #region Logs
        /// <summary>
        /// Writes the message to the current log as an information entry.
        /// </summary>
        public void Trace(string message)
        {
            Logs.CurrentLog.AddNew(message, LogType.INFORMATION);
        }
        #endregion
    }
}
