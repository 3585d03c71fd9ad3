// Stand-in for the host shell's session manager: keeps the documents (view models) the plug-ins add and
// finds them again by id; documents remove themselves from Children when they close.
using System;
using System.Linq;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Start
{
    public class AOTSessionManager : AOTBasicViewModel
    {
        public AOTSessionManager()
        {
            Type = "AOTSessionManager";
        }

        /// <summary>
        /// AddDocument: each IAOTViewModel in Parameters becomes a child.
        /// GetViewModelByID: Results gets the child whose DataId is Parameters[0] (a Guid or its text).
        /// CanOpenFile, IsExistingVM: asked of each child whose Type is among Parameters, until one answers.
        /// IsChildProjectDirty, CloseChildProject: Results gets the dirty children, or the pane names of
        /// all children, whose ParentSyncVMID is Parameters[0].
        /// ReSetCaseInfo: the child whose DataId is Parameters[0] gets the rest of Parameters.
        /// Other commands leave Results empty.
        /// </summary>
        public override void RunCommand(string commandname, object args = null)
        {
            var parameter = args as CommandComplexParameter;
            if (parameter == null)
            {
                return;
            }
            switch (commandname)
            {
                case "AddDocument":
                    foreach (var document in parameter.Parameters.OfType<IAOTViewModel>())
                    {
                        if (!Children.Contains(document))
                        {
                            Children.Add(document);
                        }
                        var basic = document as AOTBasicViewModel;
                        if (basic != null)
                        {
                            basic.Parent = this;
                        }
                    }
                    break;
                case "GetViewModelByID":
                    Guid id;
                    if (parameter.Parameters.Count > 0 && parameter.Parameters[0] != null && Guid.TryParse(parameter.Parameters[0].ToString(), out id))
                    {
                        var document = Children.FirstOrDefault(c => c.DataId == id);
                        if (document != null)
                        {
                            parameter.Results.Add(document);
                        }
                    }
                    break;
                case "CanOpenFile":
                case "IsExistingVM":
                    foreach (var document in Children.Where(c => parameter.Parameters.Contains(c.Type)).ToList())
                    {
                        document.RunCommand(commandname, parameter);
                        if (parameter.Results.Count > 0)
                        {
                            break;
                        }
                    }
                    break;
                case "IsChildProjectDirty":
                case "CloseChildProject":
                    foreach (var document in Children.Where(c => Equals(c.GetDataObject("ParentSyncVMID"), parameter.Parameters[0])).ToList())
                    {
                        if (commandname == "CloseChildProject")
                        {
                            parameter.Results.Add(document.DataId.ToString());
                        }
                        else if (document.IsDirty)
                        {
                            parameter.Results.Add(document);
                        }
                    }
                    break;
                case "ReSetCaseInfo":
                    var parent = Children.FirstOrDefault(c => string.Equals(c.DataId.ToString(), parameter.Parameters[0] as string));
                    if (parent != null)
                    {
                        var rest = new CommandComplexParameter();
                        rest.Parameters.AddRange(parameter.Parameters.Skip(1));
                        parent.RunCommand(commandname, rest);
                    }
                    break;
            }
        }
    }
}
