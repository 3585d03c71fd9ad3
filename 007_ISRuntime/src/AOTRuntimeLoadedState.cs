/*
 * Runtime state named "LoadedState" whose CanRunCommand returns null for every command and
 * argument, so nothing is refused.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTRuntimeLoadedState : IAOTState
    {
        public String GetState() { return "LoadedState"; }

        public String CanRunCommand(string commandname, object args) 
        {
            String result = null;
            return result;
        }
    }
}
