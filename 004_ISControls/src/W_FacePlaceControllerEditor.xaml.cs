/*
 * Edits which tags feed each slot of a controller face plate. The window holds three dependency
 * properties: IsCancelled, the Tags pool and the FacePlate being edited. IsCancelled starts true,
 * and only OK sets it to false before closing, so a caller reads it after the window has closed.
 * Each clear button sets one slot of FacePlate to null, and does nothing when no face plate is
 * set. The prepopulate button builds a name prefix from a configured format and the parent's
 * Header and Footer. It then fills sixteen slots with tags whose HysysVar matches that prefix plus
 * a configured suffix. A warning appears when none match, and exceptions are logged instead of
 * being raised.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using IS.Helper.Localisation;

namespace IS.Controls
{
    /// <summary>
    /// Controller face plate editor
    /// </summary>
    public partial class W_ISFacePlaceControllerEditor : GlassWindow
    {
        #region Properties
        /// <summary>
        /// The default of true means that closing by Cancel or by the window frame both report
        /// cancellation.
        /// </summary>
        public static readonly DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(W_ISFacePlaceControllerEditor), new UIPropertyMetadata(true));
        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        /// <summary>
        /// Pool of candidate tags. Prepopulation searches it, so it must be set before that button
        /// is used.
        /// </summary>
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(Tags), typeof(W_ISFacePlaceControllerEditor), new UIPropertyMetadata(null));
        public Tags Tags
        {
            get { return (Tags)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Slots are changed in place on this object, so edits reach the caller's face plate even
        /// when the dialog is cancelled.
        /// </summary>
        public static readonly DependencyProperty FacePlateProperty = DependencyProperty.Register("FacePlate", typeof(FacePlate_Controller), typeof(W_ISFacePlaceControllerEditor), new UIPropertyMetadata(null));
        public FacePlate_Controller FacePlate
        {
            get { return (FacePlate_Controller)GetValue(FacePlateProperty); }
            set { SetValue(FacePlateProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public W_ISFacePlaceControllerEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Apply Template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Localized text is applied after the template exists, so that the template's parts
            // are translated too.
            LanguageDescriptor.Translate(this);
        }
        #endregion

        #region Event Handlers
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each clear handler follows the same pattern: null the one slot, guarded against a
        /// missing face plate.
        /// </summary>
        private void SP_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.SP = null;
        }

        /// <summary>
        /// SP2 and Mode2 can be cleared here, but prepopulation never assigns them.
        /// </summary>
        private void SP2_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.SP2 = null;
        }

        private void OP_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.OP = null;
        }

        private void PV_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.PV = null;
        }

        private void AL_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.AL = null;
        }

        private void LL_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.LL = null;
        }

        private void L_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.L = null;
        }

        private void H_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.H = null;
        }

        private void HH_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.HH = null;
        }

        private void KP_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.KP = null;
        }

        private void TI_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.TI = null;
        }

        private void TD_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.TD = null;
        }

        private void Mode_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.Mode = null;
        }

        private void Mode2_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.Mode2 = null;
        }

        private void LStatus_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.LStatus = null;
        }

        private void LLStatus_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.LLStatus = null;
        }

        private void HStatus_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.HStatus = null;
        }

        private void HHStatus_Click(object sender, RoutedEventArgs e)
        {
            if (FacePlate != null)
                FacePlate.HHStatus = null;
        }
        #endregion

        private void btnPrepopulateTags_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The configured format gets the parent's Header as {0} and Footer as {1}. For
                // example, the format "{0}-{1}." with Header "FIC" and Footer "100" gives
                // "FIC-100.". A null FacePlate, Parent or Tags throws, and the exception is caught
                // below.
                string header = string.Format(ConfigurationData.CurrentConfiguration.ControllerTagMatches.Header, FacePlate.Parent.Header, FacePlate.Parent.Footer);

                bool match = false;
                // An empty prefix skips every lookup, so match stays false and the warning is
                // shown with an empty name.
                if (!string.IsNullOrEmpty(header))
                {
                    // Each lookup compares lower-cased strings, so matching ignores case, and it
                    // takes the first hit. A miss assigns null, so prepopulation also clears any
                    // tag set earlier in that slot.
                    FacePlate.SP = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.SP).ToLower());
                    if (FacePlate.SP != null)
                        match = true;

                    FacePlate.OP = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.OP).ToLower());
                    if (FacePlate.OP != null)
                        match = true;

                    FacePlate.PV = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.PV).ToLower());
                    if (FacePlate.PV != null)
                        match = true;

                    FacePlate.AL = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.AL).ToLower());
                    if (FacePlate.AL != null)
                        match = true;

                    FacePlate.LL = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.LL).ToLower());
                    if (FacePlate.LL != null)
                        match = true;

                    FacePlate.L = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.L).ToLower());
                    if (FacePlate.L != null)
                        match = true;

                    FacePlate.H = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.H).ToLower());
                    if (FacePlate.H != null)
                        match = true;

                    FacePlate.HH = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.HH).ToLower());
                    if (FacePlate.HH != null)
                        match = true;

                    // Suffix keys do not always share the slot's name: KP uses K, TI and TD use Ti
                    // and Td, and the status slots use LAS, LLAS, HAS and HHAS.
                    FacePlate.KP = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.K).ToLower());
                    if (FacePlate.KP != null)
                        match = true;

                    FacePlate.TI = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.Ti).ToLower());
                    if (FacePlate.TI != null)
                        match = true;

                    FacePlate.TD = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.Td).ToLower());
                    if (FacePlate.TD != null)
                        match = true;

                    FacePlate.Mode = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.mode).ToLower());
                    if (FacePlate.Mode != null)
                        match = true;

                    FacePlate.LStatus = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.LAS).ToLower());
                    if (FacePlate.LStatus != null)
                        match = true;

                    FacePlate.LLStatus = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.LLAS).ToLower());
                    if (FacePlate.LLStatus != null)
                        match = true;

                    FacePlate.HStatus = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.HAS).ToLower());
                    if (FacePlate.HStatus != null)
                        match = true;

                    FacePlate.HHStatus = Tags.FirstOrDefault(t => t.HysysVar.ToLower() == string.Format("{0}{1}", header,
                    ConfigurationData.CurrentConfiguration.ControllerTagMatches.HHAS).ToLower());
                    if (FacePlate.HHStatus != null)
                        match = true;
                }

                // One matched slot is enough to suppress the warning, even if all the others came
                // back null.
                if (!match)
                    MessageBox.Show(string.Format(AOTResource.MODULE_EDITOR_FACE_PLATE_NO_MATCH, header), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning); 
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed. Slots assigned before the failure keep their
                // new values.
                Injection.WriteLine(ex);
            }
        }
    }
}
