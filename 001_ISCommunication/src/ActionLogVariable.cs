/*
 * One recorded action: a variable ID, a time and a value, and each setter raises a change notice
 * only when the value really changes. Serialize writes the three fields as one comma-separated
 * line.
 */
using System;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;
using System.Runtime.CompilerServices;

namespace IS.Communication
{
	public class ActionLogVariable : Base
	{
		#region Fields

		private Guid _VariableID;
		private double _Time;
		private double _Value;

		#endregion

		#region Properties

		public Guid VariableID
		{
			get
			{
				return _VariableID;
			}
			set
			{
				if (_VariableID == value) return;
				_VariableID = value;
				OnChange();
			}
		}

		public double Time
		{
			get
			{
				return _Time;
			}
			set
			{
				if (_Time == value) return;
				_Time = value;
				OnChange();
			}
		}

		public double Value
		{
			get
			{
				return _Value;
			}
			set
			{
				if (_Value == value) return;
				_Value = value;
				OnChange();
			}
		}

		#endregion

		#region Constructor

		public ActionLogVariable(Guid variableID, double time, double value)
		{
			VariableID = variableID;
			Time = time;
			Value = value;
		}

		#endregion

		/// <summary>
		/// Invariant culture keeps the decimal point a dot, so 1500.5 never becomes "1500,5", which
		/// would split into four parts and be dropped by ActionLogVariables.Deserialize.
		/// </summary>
		public string Serialize()
		{
			return string.Format("{0},{1},{2}", VariableID, Time.ToString(System.Globalization.CultureInfo.InvariantCulture), Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
