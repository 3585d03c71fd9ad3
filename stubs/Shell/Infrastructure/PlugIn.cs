// Stand-in for the host shell's base plug-in (AspenTech.AspenOperatorTraining.Infrastructure.AOTBasicPlugIn):
// the IS.Core.IPlugin members the plug-ins don't declare, and ShowScreen, which asks the shell for a screen.
using System;
using System.Windows.Input;
using System.Windows.Media;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace AspenTech.AspenOperatorTraining.Infrastructure
{
    public abstract class AOTBasicPlugIn : IPlugin
    {
        private string _TabTitle;

        public IUnityContainer UnityContainer { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public ICommand Command { get; set; }

        public virtual IPluginHost Host { get; set; }

        public abstract Guid ID { get; }

        /// <summary>
        /// The text of NameID in the resources, or NameID itself when there is none.
        /// </summary>
        public virtual string Name
        {
            get
            {
                var text = typeof(AOTResource).GetProperty(NameID ?? string.Empty);
                return text != null ? text.GetValue(null, null) as string : NameID;
            }
        }

        public abstract string GroupID { get; }

        public abstract int GroupOrder { get; }

        public abstract string SubGroupID { get; }

        public abstract int SubGroupOrder { get; }

        public abstract int Order { get; }

        public abstract string NameID { get; }

        public abstract string DescriptionID { get; }

        public abstract string Author { get; }

        public abstract string Version { get; }

        public abstract bool AllowMultiple { get; }

        public abstract ImageSource Icon { get; }

        public abstract bool ForceLoad { get; }

        /// <summary>
        /// The plug-in's Name until a title is set.
        /// </summary>
        public string TabTitle
        {
            get { return _TabTitle ?? Name; }
            set { _TabTitle = value; }
        }

        public abstract Brush TabBrush { get; }

        public abstract MenusContainer MenuItems { get; }

        public abstract IConfiguration Configuration { get; }

        public event OpenPluginEventHandler OpenPlugin;

        public abstract void Initialize();

        public abstract void ApplySecurity();

        public abstract void Dispose();

        public virtual void Open(string file)
        {
        }

        public virtual void Open2(string file, bool start = false)
        {
        }

        /// <summary>
        /// Asks the shell, through ShowScreenEvent, to show the screen made by the factory under
        /// factoryKey for the subject, placed as the options say.
        /// </summary>
        public void ShowScreen(string factoryKey, ScreenSubject subject, ShowScreenOptions options)
        {
            var args = new ShowScreenEventArgs
            {
                ScreenFactoryKey = factoryKey,
                ScreenSubject = subject
            };
            if (options != null)
            {
                args.ApplyShowScreenOptions(options);
            }
            EventAggregator.GetEvent<ShowScreenEvent>().Publish(args);
        }
    }
}
