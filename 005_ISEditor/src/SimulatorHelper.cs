/*
 * Wraps one simulator-specific case helper, chosen from the project's connection type, and
 * forwards each ISimulatorCase call to it. If the project is null, or the type is none of Hysys,
 * ACM or AspenDynamics, no helper exists. In that case every call does nothing and returns false,
 * null or an empty list.
 */
using System.Collections.Generic;
using IS.Core;

namespace IS.Editor
{
	public class SimulatorHelper : ISimulatorCase
	{
		private ISimulatorCase _SimulatorCase;
		public ConnectionTypes SimulatorConnectionTypes {get; set;}
		public SimulatorHelper(Project project)
		{
			// With a null project, SimulatorConnectionTypes also stays at its default value.
			if (project == null)
				return;

			if (project.Globals.ConnectionType == ConnectionTypes.Hysys)
			{
				_SimulatorCase = new HYSYSCaseHelper();
			}
			else if (project.Globals.ConnectionType == ConnectionTypes.ACM
				|| project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
			{
				// ACM and AspenDynamics share the same helper.
				_SimulatorCase = new APDynamicsCaseHelper();
			}

			this.SimulatorConnectionTypes = project.Globals.ConnectionType;
		}

		public bool OpenSimulatorCase(Project _project)
		{
			if (_SimulatorCase == null)
				return false;
			// Returns false when no helper was chosen, which callers cannot tell apart from a
			// failed open.
			return _SimulatorCase.OpenSimulatorCase(_project);
		}

		public object GetCaseDataTable(string dataTableName)
		{
			if (_SimulatorCase == null)
				return null;
			return _SimulatorCase.GetCaseDataTable(dataTableName);
		}

		public object GetCaseStrems(string dataTableName)
		{
			if (_SimulatorCase == null)
				return null;
			return _SimulatorCase.GetCaseStrems(dataTableName);
		}

		public void SaveCase()
		{
			if (_SimulatorCase == null)
				return;
			_SimulatorCase.SaveCase();
		}

		public void CloseCase()
		{
			if (_SimulatorCase == null)
				return;
			_SimulatorCase.CloseCase();
		}

		public void MakeSimulatorVisible(bool visible)
		{
			if (_SimulatorCase == null)
				return;
			_SimulatorCase.MakeSimulatorVisible(visible);
		}

		public void KillSimulator(Project _project)
		{
			if (_SimulatorCase == null)
				return;
			_SimulatorCase.KillSimulator(_project);
		}

		public List<SimStreamClass> GetBoundaryStreamsFromCase(Project _project)
		{
			// Returns an empty list rather than null, so callers can enumerate the result without
			// a check.
			if (_SimulatorCase == null)
				return new List<SimStreamClass>();
			return _SimulatorCase.GetBoundaryStreamsFromCase(_project);
		}

		public List<DataTableClass> GetDataTablesFromCase(Project _project)
		{
			if (_SimulatorCase == null)
				return new List<DataTableClass>();
			return _SimulatorCase.GetDataTablesFromCase(_project);
		}
	}
}
