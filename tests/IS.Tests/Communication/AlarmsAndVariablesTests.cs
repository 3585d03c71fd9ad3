/*
 * Checks how an alarm's status follows its variable's value from one check to the next. The first
 * test raises the variable above a High threshold, lowers it before acknowledgement, then raises,
 * acknowledges and lowers it again. It also checks that the collection's LastAlarms, totals and
 * HasCritical follow the status. The second test checks a lone Low alarm with CheckAlarm, first
 * with an int value and then with a double.
 */
using System;
using System.Threading;
using IS.Communication;
using IS.Core;
using Xunit;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Tests.Communication
{
    public class AlarmsAndVariablesTests
    {
        [Fact]
        public void HighAlarmGoesOnThenInactiveThenClearsOnceAcknowledged()
        {
            // 5.0 is under the threshold of 10, so the first check finds no alarm.
            var variable = new Variable { ID = Guid.NewGuid(), Name = "TI-100", HysysVar = "TI-100", Value = 5.0 };
            var variables = new Variables();
            variables.Add(variable);
            var alarm = new AlarmVariable(new Tags()) { Name = "High temperature", Variable = variable, Threshold = 10, Condition = AlarmConditions.High, Priority = AlarmPriorities.Critical };
            var alarms = new AlarmVariables(new Tags(), new Alarms(null), variables);
            alarms.Add(alarm);

            alarms.CheckAlarms(CancellationToken.None);
            Assert.Equal(AlarmStatuses.NoAlarm, alarm.Status);

            variable.Value = 12.0;
            alarms.CheckAlarms(CancellationToken.None);
            Assert.Equal(AlarmStatuses.NotAcknowledged, alarm.Status);
            Assert.Contains(alarm, alarms.LastAlarms);
            Assert.Equal(1, alarms.TotalNumberOfAlarms);
            Assert.True(alarms.HasCritical);

            // Falling back below the threshold before acknowledgement leaves the alarm Inactive,
            // and it is still counted as not acknowledged.
            variable.Value = 5.0;
            alarms.CheckAlarms(CancellationToken.None);
            Assert.Equal(AlarmStatuses.Inactive, alarm.Status);
            Assert.Equal(1, alarms.NumberOfAlarmsNotAcknowledged);

            variable.Value = 12.0;
            alarms.CheckAlarms(CancellationToken.None);
            // Setting the status by hand acts as the user's acknowledgement, and the next check
            // above the threshold keeps it.
            alarm.Status = AlarmStatuses.Acknowledged;
            alarms.CheckAlarms(CancellationToken.None);
            Assert.Equal(AlarmStatuses.Acknowledged, alarm.Status);

            variable.Value = 5.0;
            // Once acknowledged and back at 5.0, the alarm clears and leaves LastAlarms and the
            // total.
            alarms.CheckAlarms(CancellationToken.None);
            Assert.Equal(AlarmStatuses.NoAlarm, alarm.Status);
            Assert.DoesNotContain(alarm, alarms.LastAlarms);
            Assert.Equal(0, alarms.TotalNumberOfAlarms);
        }

        [Fact]
        public void LowAlarmIgnoresValuesThatAreNotDoubles()
        {
            // 3 is an int below the Low threshold of 10, yet it raises nothing, while the double
            // 4.0 does.
            var variable = new Variable { ID = Guid.NewGuid(), Name = "LI-1", HysysVar = "LI-1", Value = 3 };
            var alarm = new AlarmVariable(new Tags()) { Variable = variable, Threshold = 10, Condition = AlarmConditions.Low };

            alarm.CheckAlarm();
            Assert.Equal(AlarmStatuses.NoAlarm, alarm.Status);

            variable.Value = 4.0;
            alarm.CheckAlarm();
            Assert.Equal(AlarmStatuses.NotAcknowledged, alarm.Status);
        }
    }
}
