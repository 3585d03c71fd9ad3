using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using IS.Helper;
using IS.Core;

namespace IS.Controls
{
    public class ISProjectCanvas : ISCanvas
    {

        /// <summary>
        /// A null project is accepted, in which case CanvasData is not created here.
        /// </summary>
        public ISProjectCanvas(Project project)
        {
            this.Project = project;
            if (this.Project != null)
            {
                this.CanvasData = this.Project.CreateCanvasData();
            }

        }

        /// <summary>
        /// Gets or sets the Project this canvas relates to.
        /// This is used to retrieve the AOTScreens List.
        /// </summary>
        public Project Project { get; set; }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after the base dispose, so the canvas no longer holds the project.
            this.Project = null;
        }
    }
}
