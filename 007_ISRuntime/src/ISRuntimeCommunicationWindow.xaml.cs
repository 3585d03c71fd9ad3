/*
 * A glass window that hosts the communication control. The constructor hands the view model to
 * that control and sets a help ID, and Communication is a dependency property that is cleared when
 * the window closes.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Controls;
using IS.Core;
using IS.Communication;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISRuntimeCommunicationWindow.xaml
    /// </summary>
    public partial class ISRuntimeCommunicationWindow : GlassWindow, IDisposable
    {
        #region Fields
        public static readonly DependencyProperty CommunicationProperty =
        DependencyProperty.Register("Communication", typeof(ICommunication), typeof(ISRuntimeCommunicationWindow), new UIPropertyMetadata(null));
        #endregion Fields

        #region Constructors
        public ISRuntimeCommunicationWindow(IAOTViewModel vm)
        {
            InitializeComponent();

            this.communicationCtrl.ViewModel = vm;

            this.SetValue(AOTHelpProvider.HelpIdProperty, "23");
        }
        #endregion Constructors

        #region Properties
        public ICommunication Communication
        {
            get { return (ICommunication)GetValue(CommunicationProperty); }
            set { SetValue(CommunicationProperty, value); }
        }
        # endregion Properties

        #region Methods
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Dispose runs after the Closing handlers whether or not they set e.Cancel, so
            // Communication is cleared even if the window stays open.
            Dispose();
        }

        /// <summary>
        /// Only clears the Communication reference; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            Communication = null;
        }
        #endregion Methods
    }
}
