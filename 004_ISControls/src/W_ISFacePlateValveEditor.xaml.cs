/*
 * Modal dialog for editing a valve face plate, with a shortcut that fills three tag fields by
 * matching tag variable names against patterns from the current configuration. Callers set
 * FacePlate and Tags before showing it and read IsCancelled afterwards. IsCancelled starts true
 * and only the OK button clears it. Text is translated once the template is applied.
 */
using System;
using System.Linq;

namespace IS.Controls
{
    using IS.Core;
    using IS.Helper.Localisation;
    using System.Windows;
    using System.Windows.Controls;

    public partial class W_ISFacePlateValveEditor : GlassWindow
    {
        /// <summary>
        /// Defaulting to true makes a close by the title bar or by Cancel count as cancelled.
        /// </summary>
        public static readonly DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(W_ISFacePlateValveEditor), new UIPropertyMetadata(true));

        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(Tags), typeof(W_ISFacePlateValveEditor), new UIPropertyMetadata(null));

        public static readonly DependencyProperty FacePlateProperty = DependencyProperty.Register("FacePlate", typeof(FacePlate_Valve), typeof(W_ISFacePlateValveEditor), new UIPropertyMetadata(null));

        public W_ISFacePlateValveEditor()
        {
            InitializeComponent();
        }

        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        public Tags Tags
        {
            get { return (Tags)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        public FacePlate_Valve FacePlate
        {
            get { return (FacePlate_Valve)GetValue(FacePlateProperty); }
            set { SetValue(FacePlateProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LanguageDescriptor.Translate(this);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnPrepopulateTags_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The configured header pattern is filled with the parent's header; an empty
                // result skips all three lookups.
                string header = string.Format(ConfigurationData.CurrentConfiguration.ValveTagMatches.Header, FacePlate.Parent.Header);
                if (!string.IsNullOrEmpty(header))
                {
                    // Each lookup compares lower-cased strings, so matching ignores case; with a
                    // header of "FV1" and an OP suffix of ".OP", a tag whose HysysVar is "fv1.op"
                    // is picked. FirstOrDefault sets the field to null when nothing matches,
                    // replacing any earlier choice.
                    FacePlate.OpenPercent = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header, ConfigurationData.CurrentConfiguration.ValveTagMatches.OP).ToLower());
                    FacePlate.FailState = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header, ConfigurationData.CurrentConfiguration.ValveTagMatches.FR).ToLower());
                    FacePlate.OpenCloseAction = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header, ConfigurationData.CurrentConfiguration.ValveTagMatches.open).ToLower());
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as from a null FacePlate, Parent, Tags or HysysVar, is
                // logged, and fields already assigned before it keep their new values.
                Helper.Injection.WriteLine(ex);
            }
        }
    }
}
