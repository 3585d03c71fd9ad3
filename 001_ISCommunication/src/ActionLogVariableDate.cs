/*
 * An action that carries an absolute Timestamp; the base Time is set to int.MinValue, and
 * ActionLogVariables.AddActions turns the timestamp into a millisecond offset.
 */
using System;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;
using System.Runtime.CompilerServices;

namespace IS.Communication
{
	public class ActionLogVariableDate : ActionLogVariable
	{
		#region Fields

		private DateTime _Timestamp;

		#endregion

		#region Properties
		public DateTime Timestamp
		{
			get
			{
				return _Timestamp;
			}
			set
			{
				if (_Timestamp == value) return;
				_Timestamp = value;
				OnChange();
			}
		}

		#endregion

		#region Constructor

		public ActionLogVariableDate(Guid variableID, DateTime timestamp, double value) : base(variableID, int.MinValue, value)
		{
			Timestamp = timestamp;
		}

		#endregion
	}
}
