/*
 * Reports "LoadFailState" but keeps the original state's list of allowed commands.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTRuntimeLoadFailState : AOTRuntimeOriginalState
    {
        public override String GetState() { return "LoadFailState"; }
    }
}
