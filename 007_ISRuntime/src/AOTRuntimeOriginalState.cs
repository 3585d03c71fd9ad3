/*
 * Default runtime state: CanRunCommand returns null for a fixed list of thirteen commands and
 * "can't run " plus the command name for any other, e.g. "can't run LoadSnapShot". Matching is by
 * exact, case-sensitive string.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTRuntimeOriginalState : IAOTState
    {
        /// <summary>
        /// Virtual so a derived state can report another name while reusing these command rules.
        /// </summary>
        public virtual String GetState() { return "OriginalState"; }

        public String CanRunCommand(string commandname, object args)
        {
            String result = null;
            switch (commandname)
            {
                case "InitializeProject": break;
                case "RuntimeTabOpen": break;
                case "Close": break;
                case "IsIntegratorRunning": break;
                case "UpdateStatusText": break;
                case "OPEN": break;
                case "CommunicationPropertyChanged": break;
                case "NewProject": break;
                case "GetFileName": break;
                case "GetSequencersFromPath": break;
                case "GetSnapshotsFromPath": break;
                case "CanOpenFile": break;
                case "GetCurrentState": break;
                default: result = "can't run " + commandname; break;
            }
            return result;
        }
    }
}
