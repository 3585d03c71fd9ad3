/*
 * Tests runtime state command gating, the round trip of stored configuration, and how a
 * performance index accumulates. Each test builds its own objects. The settings test swaps the
 * static StorePath for a fresh folder and restores it afterwards.
 */
using System;
using System.IO;
using IS.Core;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Helper;
using IS.Runtime;
using Xunit;

namespace IS.Tests.Runtime
{
    public class RuntimeTests
    {
        [Theory]
        [InlineData(typeof(AOTRuntimeOriginalState), "InitializeProject", true)]
        [InlineData(typeof(AOTRuntimeOriginalState), "StartIntegrator", false)]
        [InlineData(typeof(AOTRuntimeLoadingState), "InitializeProject", false)]
        [InlineData(typeof(AOTRuntimeLoadingState), "UpdateStatusText", true)]
        [InlineData(typeof(AOTRuntimeLoadedState), "LoadSnapShot", true)]
        [InlineData(typeof(AOTRuntimeRunningState), "LoadSnapShot", false)]
        [InlineData(typeof(AOTRuntimeRunningState), "StopIntegrator", true)]
        [InlineData(typeof(AOTSnapshotLoaddingState), "UpdateState", true)]
        [InlineData(typeof(AOTSnapshotLoaddingState), "GetCurrentState", false)]
        public void EachStateAllowsItsCommands(System.Type stateType, string command, bool allowed)
        {
            // CanRunCommand answers null or empty to allow a command and returns text to refuse
            // it. Each state is made with its parameterless constructor.
            var state = (IAOTState)System.Activator.CreateInstance(stateType);
            Assert.Equal(allowed, string.IsNullOrEmpty(state.CanRunCommand(command, null)));
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string storePath = ApplicationSessionInformation.StorePath;
            ApplicationSessionInformation.StorePath = folder;
            try
            {
                // A fresh folder holds no stored settings, so Deserialize is expected to give
                // defaults, with a Name width of 100.
                var data = ConfigurationData.Deserialize();
                Assert.Equal(100, data.AlarmWidths.Name);
                data.AlarmWidths.Name = 140;
                data.AlarmWidths.Timestamp = 90;
                data.Serialize();

                var read = ConfigurationData.Deserialize();
                Assert.Equal(140, read.AlarmWidths.Name);
                Assert.Equal(90, read.AlarmWidths.Timestamp);
                // Status was never set, so it keeps its default of 50 through the write and the
                // read.
                Assert.Equal(50, read.AlarmWidths.Status);
            }
            finally
            {
                // StorePath is static, so it is restored in finally even when an assertion fails.
                ApplicationSessionInformation.StorePath = storePath;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void IntegratedVariableAddsWeightedValueOverTimeAndThresholdOnlyWhilePastIt()
        {
            var integrated = new IS.Communication.Variable { Name = "FI-1", Value = 3.0, PI_Type = PerformanceIndicatorTypes.Integrate, PI_WeightFactor = 2 };
            var index = new IS.Communication.PerformanceIndex(integrated);
            // About 10 s pass after the index is made, so 3.0 × weight 2 × 10 s = 60, checked to
            // one decimal place.
            index.Update(DateTime.Now.AddSeconds(10));
            Assert.Equal(60, index.IndexContribution, 1);

            var limited = new IS.Communication.Variable { Name = "TI-1", Value = 120.0, PI_Type = PerformanceIndicatorTypes.Threshold, PI_ThresholdType = ThresholdTypes.Max, PI_ThresholdMax = 100, PI_WeightFactor = 0.5 };
            var threshold = new IS.Communication.PerformanceIndex(limited);
            DateTime now = DateTime.Now.AddSeconds(4);
            threshold.Update(now);
            // About 4 s past the maximum adds weight × seconds, 0.5 × 4 = 2, no matter how far 120
            // is past 100.
            Assert.Equal(2, threshold.IndexContribution, 1);

            limited.Value = 80.0;
            threshold.Update(now.AddSeconds(1));
            threshold.Update(now.AddSeconds(10));
            // The second up to now+1 still counts and adds 0.5, giving 2.5. The nine seconds after
            // the value fell to 80 add nothing.
            Assert.Equal(2.5, threshold.IndexContribution, 1);
        }
    }
}
