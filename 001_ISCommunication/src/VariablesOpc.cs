using System.Collections.Generic;
using System.Linq;
using IS.Core;

namespace IS.Communication
{
    public class VariableOpc : Variable
    {
        public VariableOpc(string casename)
            : base(casename)
        {
        }
    }

    public class VariablesOpc : Variables
    {
        public VariablesOpc(IEnumerable<Tag> tags, string casename)
            : base(tags, casename)
        {
        }

        internal override Variable GetNewVariableInstance()
        {
            return new VariableOpc(CaseName);
        }
    }

    public class VariableOpcUA : Variable
    {
        public VariableOpcUA(string casename)
            : base(casename)
        {
        }

        public Opc.Ua.NodeId OPCUA_NodeId { get; set; }

        /// <summary>
        /// Value of the last read from the server.
        /// </summary>
        internal object _lastReadValue;
    }

    public class VariablesOpcUA : Variables
    {
        public VariablesOpcUA(IEnumerable<Tag> tags, string casename)
            : base(tags, casename)
        {
        }

        internal override Variable GetNewVariableInstance()
        {
            return new VariableOpcUA(CaseName);
        }

        /// <summary>
        /// Node names on the server, one per variable (its HysysVar).
        /// </summary>
        public string[] OPCItemNames
        {
            get { return this.Select(v => v.HysysVar).ToArray(); }
        }
    }

    public class VariableHysys : Variable
    {
        public VariableHysys(string casename)
            : base(casename)
        {
        }
    }

    public class VariablesHysys : Variables
    {
        public VariablesHysys(IEnumerable<Tag> tags, string casename)
            : base(tags, casename)
        {
        }

        internal override Variable GetNewVariableInstance()
        {
            return new VariableHysys(CaseName);
        }
    }

    /// <summary>
    /// One variable of a synchronised project: the same-named variables of its members.
    /// </summary>
    public class VariableManager : Variable
    {
        public VariableManager(string casename)
            : base(casename)
        {
            Variables = new List<Variable>();
            FirstTime = true;
        }

        public List<Variable> Variables { get; private set; }

        /// <summary>
        /// True until the first synchronisation has copied the master's value to the others.
        /// </summary>
        public bool FirstTime { get; set; }
    }

    /// <summary>
    /// Merged variables of a synchronised project; the manager adds them as it merges.
    /// </summary>
    public class VariablesManager : Variables
    {
        public VariablesManager(Tags tags)
        {
        }
    }
}
