// Stand-in for the host shell's view-model contracts and base (AspenTech.AspenOperatorTraining.Infrastructure):
// IAOTViewModel, AOTBasicViewModel, IAOTCommonControl, IAOTState and the command parameter classes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace AspenTech.AspenOperatorTraining.Infrastructure
{
    public interface IAOTViewModel
    {
        Guid DataId { get; }

        string Name { get; set; }

        string Type { get; }

        string FileNameWithExtension { get; set; }

        bool IsDirty { get; set; }

        object GetDataObject(string name);

        void SetDataObject(string name, object data);

        void RunCommand(string commandname, object args = null);
    }

    public abstract class AOTBasicViewModel : IAOTViewModel
    {
        private readonly Guid _DataId = Guid.NewGuid();
        private readonly ObservableCollection<IAOTViewModel> _Children = new ObservableCollection<IAOTViewModel>();

        public IUnityContainer UnityContainer { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public Guid DataId
        {
            get { return _DataId; }
        }

        public virtual string Name { get; set; }

        public string Type { get; set; }

        public string FileNameWithExtension { get; set; }

        public virtual bool IsDirty { get; set; }

        /// <summary>
        /// The view model that holds this one in its Children (the session manager for documents).
        /// </summary>
        public AOTBasicViewModel Parent { get; set; }

        public ObservableCollection<IAOTViewModel> Children
        {
            get { return _Children; }
        }

        public virtual object GetDataObject(string name)
        {
            return null;
        }

        public virtual void SetDataObject(string name, object data)
        {
        }

        public virtual void RunCommand(string commandname, object args = null)
        {
        }

        public virtual bool CanRunCommand(string commandname, object args)
        {
            return true;
        }

        /// <summary>
        /// Called when the view model's state changes; view models with states override it.
        /// </summary>
        public virtual void ChangeState(string state)
        {
        }

        /// <summary>
        /// Pane names must be identifiers: every character that is not a letter, digit or '_'
        /// becomes '_', and a leading digit gets a '_' before it ("1a-b" gives "_1a_b").
        /// </summary>
        public static string MakeLegalPaneName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var legal = new StringBuilder(name.Length + 1);
            if (char.IsDigit(name[0]))
            {
                legal.Append('_');
            }
            foreach (char c in name)
            {
                legal.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return legal.ToString();
        }
    }

    public interface IAOTCommonControl
    {
        void Closing();

        void RunCommand(string commandname, object args);
    }

    public interface IAOTState
    {
        string GetState();

        string CanRunCommand(string commandname, object args);
    }

    public class CommandComplexParameter
    {
        private readonly List<object> _Parameters = new List<object>();
        private readonly List<object> _Results = new List<object>();

        public List<object> Parameters
        {
            get { return _Parameters; }
        }

        public List<object> Results
        {
            get { return _Results; }
        }
    }

    public class CommandGeneralParameter
    {
        public object Parameter { get; set; }

        public object Result { get; set; }
    }
}
