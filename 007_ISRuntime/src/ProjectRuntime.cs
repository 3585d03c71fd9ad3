using System.Windows.Controls;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Unity;
using AspenTech.Visualisation.CommonShell;
using AspenTech.Visualisation;
using IS.Communication;
using AspenTech.Visualisation.Wpf;

namespace IS.Runtime
{
    /// <summary>
    /// Runtime flavour of the project; it adds nothing to the base construction.
    /// </summary>
    public class ProjectRuntime : Project
    {
        public ProjectRuntime() : base()
        {
        }

    }
}
