/*
 * A window that hosts the OPC server control. Its constructor gives that control and its nested
 * communication part their view models. LoadCommunication passes straight through to the control,
 * and closing the window disposes it.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Communication;
using IS.Controls;
using System;
using System.ComponentModel;

namespace IS.OpcServer
{
    public partial class MainWindow : GlassWindow, IDisposable
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the named PART_ elements exist only once the
            // XAML has been loaded.
            this.PART_OpcServer.ViewModel = new AOTOpcServerViewModel();
            this.PART_OpcServer.PART_Communication.ViewModel = new AOTCommunicationViewModel();
        }
        public void LoadCommunication(ICommunication communication, bool startAutomatically)
        {
            PART_OpcServer.LoadCommunication(communication, startAutomatically);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing the window also releases the hosted control, which in turn releases what it
            // holds.
            Dispose();
        }
        public void Dispose()
        {
            PART_OpcServer.Dispose();
        }
    }
}
