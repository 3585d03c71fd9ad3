/*
 * Represents a variable with one extra numeric column width, PAR1, alongside the inherited widths.
 * The PAR1 setter notifies listeners only when the value really changes. FromTag builds the
 * inherited variable from a tag and then sets its column widths from the current configuration's
 * ACM width settings, so every such variable gets the same layout.
 */
using AspenTech.AspenOperatorTraining;
using IS.Core;
using Newtonsoft.Json;
using System.Windows;

namespace IS.Communication
{
    public class VariableAPDynamics : Variable
    {
        public VariableAPDynamics()
            : base("")
        {
        }


        #region Fields
        double _Width_PAR1;
        #endregion

        #region Predefined Properties
        public double Width_PAR1
        {
            get { return _Width_PAR1; }
            // The equality check skips OnChange when the same value is assigned again, so bindings
            // are not refreshed for nothing.
            set { if (_Width_PAR1 == value) return; _Width_PAR1 = value; OnChange("Width_PAR1"); }
        }
        #endregion


        #region Methods
        public override Variable FromTag(Tag tag)
        {
            // The cast relies on the base returning an instance of this class.
            var o = base.FromTag(tag) as VariableAPDynamics;
            o.Width_Name = ConfigurationData.CurrentConfiguration.ACMVariableWidths.Name;
            o.Width_DisplayValue = ConfigurationData.CurrentConfiguration.ACMVariableWidths.DisplayValue;
            o.Width_Timestamp = ConfigurationData.CurrentConfiguration.ACMVariableWidths.Timestamp;
            o.Width_Historify = ConfigurationData.CurrentConfiguration.ACMVariableWidths.Historify;
            o.Width_PAR1 = ConfigurationData.CurrentConfiguration.ACMVariableWidths.PAR1;
            // The Hysys-named width properties take their values from the ACM width settings.
            o.Width_HysysVar = ConfigurationData.CurrentConfiguration.ACMVariableWidths.ACMVar;
            o.Width_HysysVarType = ConfigurationData.CurrentConfiguration.ACMVariableWidths.ACMVarType;
            o.Width_HysysVarUnit = ConfigurationData.CurrentConfiguration.ACMVariableWidths.ACMVarUnit;
            o.Width_DefaultValue = ConfigurationData.CurrentConfiguration.ACMVariableWidths.DefaultValue;
            o.Width_IsConstant = ConfigurationData.CurrentConfiguration.ACMVariableWidths.IsConstant;
            o.Width_IsMaster = ConfigurationData.CurrentConfiguration.ACMVariableWidths.IsMaster;

            return o;
        }
        #endregion       
    }
}
