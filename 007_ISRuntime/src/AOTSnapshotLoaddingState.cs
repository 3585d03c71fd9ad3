/*
 * Snapshot-loading state: every command except UpdateState is refused with a wait message, so
 * UpdateState is the only command that gets null.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTSnapshotLoaddingState : IAOTState
    {
        public String GetState() { return "SnapshotLoaddingState"; }

        public String CanRunCommand(string commandname, object args)
        {
            String result = null;
            if (commandname != "UpdateState")
                result = "Please wait for snapshot loading. Then try again.";

            return result;
        }
    }
}
