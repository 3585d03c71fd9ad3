/*
 * A user control exposing a Communication dependency property with a null default, for the XAML
 * view to bind to; it has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IS.Core;
using Microsoft.Win32;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for CommunicationForm.xaml
    /// </summary>
    public partial class CommunicationForm : UserControl
    {
        #region Constructor
        public CommunicationForm()
        {
            InitializeComponent();
        }
        #endregion
        #region Dependency Properties
        public static readonly DependencyProperty CommunicationProperty = DependencyProperty.Register("Communication", typeof(ICommunication), typeof(CommunicationForm), new UIPropertyMetadata(null));

        public ICommunication Communication { get { return (ICommunication)this.GetValue(CommunicationProperty); } set { this.SetValue(CommunicationProperty, value); } }
        #endregion
    }
}
