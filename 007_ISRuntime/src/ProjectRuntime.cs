/*
 * Runtime subtype of Project that adds nothing and only calls the base constructor.
 */
using System.Windows.Controls;
using IS.Core;
using IS.Helper;
using Unity;
using AspenTech.Visualisation.CommonShell;
using IS.Communication;

namespace IS.Runtime
{
    public class ProjectRuntime : Project
    {
        public ProjectRuntime() : base()
        {
        }

    }
}
