using System.Collections.Generic;
using IS.Core;

namespace IS.Editor
{
    /// <summary>
    /// A simulator case opened by the editor: its data tables, boundary streams and the program
    /// that holds it.
    /// </summary>
    public interface ISimulatorCase
    {
        bool OpenSimulatorCase(Project _project);

        object GetCaseDataTable(string dataTableName);

        object GetCaseStrems(string dataTableName);

        void SaveCase();

        void CloseCase();

        void MakeSimulatorVisible(bool visible);

        void KillSimulator(Project _project);

        List<SimStreamClass> GetBoundaryStreamsFromCase(Project _project);

        List<DataTableClass> GetDataTablesFromCase(Project _project);
    }
}
