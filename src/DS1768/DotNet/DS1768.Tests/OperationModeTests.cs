/*
 * Checks the rules an operation mode applies to the two channels: which values are read-only and
 * the range of the current limit. Each test reaches the rules a different way. Opening a working
 * view runs each value's Getter actions, and setting a view value runs its Any actions. Reading
 * memory changes the consistent values with no view.
 */
using Xunit;

namespace torneTec.HostCoreServer.HWSystem.Plugin.Tests {

    public class OperationModeTests {
        private const string CH1 = "Channel 1\\Configuration\\";
        private const string CH2 = "Channel 2\\Configuration\\";

        /// <summary>
        /// Each row gives the mode, the expected read-only flags and the mode's highest current
        /// limit.
        /// </summary>
        [Theory]
        [InlineData("SFB", false, true, true, true, true, 60.0)]
        [InlineData("DBL", false, false, false, true, false, 30.0)]
        [InlineData("SCH", true, true, false, true, false, 60.0)]
        [InlineData("BLDC_B", true, true, false, false, false, 60.0)]
        public void OpeningTheViewAppliesTheModeRules(string mode, bool ch1Driver, bool ch2Driver, bool ch2Limit, bool chopper, bool ch2LowPass, double maxLimit) {
            IConsistentNode config = Host.NewBlock().ConfigData;
            config.GetValue("Configuration\\Operation Mode").Value = mode;
            // Enabling channel 2's filter first means its low-pass values end up read-only only
            // where the mode makes them so, since a disabled filter alone keeps its frequency
            // read-only.
            config.GetValue(CH2 + "Enable Configurable Low-Pass Filter").Value = true;

            WorkingNode view = new WorkingNode(config);

            Assert.Equal(ch1Driver, view.GetValue(CH1 + "Output Driver Mode").ReadOnly);
            Assert.Equal(ch2Driver, view.GetValue(CH2 + "Output Driver Mode").ReadOnly);
            Assert.Equal(ch2Limit, view.GetValue(CH2 + "Current Limit").ReadOnly);
            Assert.Equal(chopper, view.GetValue(CH2 + "Chopper Activation Threshold Voltage").ReadOnly);
            Assert.Equal(chopper, view.GetValue(CH2 + "Chopper Deactivation Threshold Voltage").ReadOnly);
            Assert.Equal(ch2LowPass, view.GetValue(CH2 + "Enable Configurable Low-Pass Filter").ReadOnly);
            Assert.Equal(ch2LowPass, view.GetValue(CH2 + "Low-Pass Filter Frequency").ReadOnly);
            Assert.Equal(ch2LowPass, view.GetValue(CH2 + "Low-Pass Filter Order").ReadOnly);
            // Channel 1's filter stays disabled, so its order is read-only in every mode.
            Assert.True(view.GetValue(CH1 + "Low-Pass Filter Order").ReadOnly);
            // Concatenating 60.0 gives "60", hence the ".0A" appended in the expected text.
            Assert.Equal("5.0A .. " + maxLimit + ".0A", view.GetValue(CH2 + "CurrentLimitRange").Value);
            Assert.True(view.GetValue(CH1 + "Current Limit").Range.Contains(maxLimit));
            // The range includes its maximum, but not 0.1 above it.
            Assert.False(view.GetValue(CH1 + "Current Limit").Range.Contains(maxLimit + 0.1));
        }

        [Fact]
        public void EditsInTheViewApplyTheModeAndLowPassRules() {
            WorkingNode view = new WorkingNode(Host.NewBlock().ConfigData);
            IWorkingValue limit = view.GetValue(CH1 + "Current Limit");
            // 40 A is allowed in the default SFB mode but lies above the 30 A that DBL allows.
            limit.Value = 40.0;

            view.GetValue("Configuration\\Operation Mode").Value = "DBL";
            view.GetValue(CH1 + "Enable Configurable Low-Pass Filter").Value = true;

            // The same working value fetched before the switch is marked invalid, so the mode
            // change must check it.
            Assert.True(limit.Invalid);
            Assert.Equal("5.0A .. 30.0A", view.GetValue(CH1 + "CurrentLimitRange").Value);
            Assert.False(view.GetValue(CH2 + "Output Driver Mode").ReadOnly);
            Assert.False(view.GetValue(CH2 + "Current Limit").ReadOnly);
            // Channel 2's filter is still off, so its frequency stays read-only even in DBL.
            Assert.True(view.GetValue(CH2 + "Low-Pass Filter Frequency").ReadOnly);
            Assert.False(view.GetValue(CH1 + "Low-Pass Filter Frequency").ReadOnly);
            Assert.False(view.GetValue(CH1 + "Low-Pass Filter Order").ReadOnly);
        }

        [Fact]
        public void ReadingMemoryOfAnotherModeAppliesItsRulesToTheConfiguration() {
            IConsistentNode source = Host.NewBlock().ConfigData;
            source.GetValue("Configuration\\Operation Mode").Value = "DBL";
            IConsistentNode target = Host.NewBlock().ConfigData;
            // Set read-only first so the test can see the DBL rules clear it.
            target.GetValue(CH2 + "Output Driver Mode").ReadOnly = true;

            Host.Plugin.ConvertModuleMemToConfigParameters(Host.Plugin.ConvertConfigParametersToModuleMem(source), target);

            Assert.False(target.GetValue(CH2 + "Output Driver Mode").ReadOnly);
            Assert.True(target.GetValue(CH2 + "Chopper Activation Threshold Voltage").ReadOnly);
            Assert.True(target.GetValue(CH2 + "Low-Pass Filter Order").ReadOnly);
            // DBL caps channel 2's limit at 30 A.
            Assert.False(target.GetValue(CH2 + "Current Limit").Range.Contains(30.1));
        }
    }
}
