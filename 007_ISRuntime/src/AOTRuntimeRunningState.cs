/*
 * Integrator-running state: only LoadSnapShot is refused, with a message to stop the integrator
 * first; every other command gets null.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTRuntimeRunningState : IAOTState
    {
        public String GetState() { return "RunningState"; }

        public String CanRunCommand(string commandname, object args)
        {
            String result = null;
            if (commandname == "LoadSnapShot")
                result = "Please stop integrator.";
            return result;
        }
    }
}
