/*
 * A variable collection whose items are created as VariableAPDynamics instances.
 */
using AspenTech.AspenOperatorTraining;
using IS.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IS.Communication
{
    public class VariablesAPDynamics : Variables
    {
        public VariablesAPDynamics(IEnumerable<Tag> tags, string CaseName)
            : base(tags, CaseName)
        {
        }

        /// <summary>
        /// This factory override gives each item the PAR1 width column.
        /// </summary>
        internal override Variable GetNewVariableInstance()
        {
            return new VariableAPDynamics();
        }
    }
}
