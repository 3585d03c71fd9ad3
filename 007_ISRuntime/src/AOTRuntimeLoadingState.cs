/*
 * Project-opening state: InitializeProject is refused with a wait message, while every other
 * command gets null and is not refused.
 */
using System;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Runtime
{
    public class AOTRuntimeLoadingState : IAOTState
    {
        public String GetState() { return "LoadingState"; }

        public String CanRunCommand(string commandname, object args) 
        {
            String result = null;

            if (commandname == "InitializeProject")
                result = "The project is opening, Please wait a moment.";

            return result; 
        }
    }
}
