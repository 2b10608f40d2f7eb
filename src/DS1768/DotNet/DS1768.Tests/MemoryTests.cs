/*
 * Checks how the plugin packs configuration, mounting and monitoring values into module memory
 * blocks and reads them back, and how single values are coded in bytes. Round trips pack one
 * block's values and read them into a fresh block, so a value that survives shows that packing and
 * reading agree.
 */
using System;
using System.Linq;
using Xunit;

namespace torneTec.HostCoreServer.HWSystem.Plugin.Tests {

    public class MemoryTests {
        [Fact]
        public void ConfigurationIsPackedIntoMergedBlocksInAddressOrder() {
            // Values at adjacent addresses merge into one block and each gap starts a new one, so
            // three addresses mean three runs of values.
            RapidProMemoryBlock[] memory = Host.Plugin.ConvertConfigParametersToModuleMem(Host.NewBlock().ConfigData);

            Assert.Equal(new uint[] { 0x00, 0x10, 0x20 }, memory.Select(block => block.Address));
            Assert.Equal(new byte[] { 0, 0x55, 0x15, 0, 0xE8, 0x03, 0, 0 }, memory[1].Data);
            Assert.Equal(10, memory[2].Data.Length);
        }

        [Fact]
        public void ConfigParameterMemoryDescribesReadableValues() {
            RapidProMemoryBlock[] memory = Host.Plugin.GetConfigParameterMemory(Host.NewBlock());

            // The parameter map adds a fourth block at 0x40, where the measurement map in
            // PluginTests also starts.
            Assert.Equal(new uint[] { 0x00, 0x10, 0x20, 0x40 }, memory.Select(block => block.Address));
            // Every byte is zero: the map gives addresses and lengths, not current values.
            Assert.All(memory, block => Assert.All(block.Data, data => Assert.Equal(0, data)));
            Assert.Null(Host.Plugin.GetConfigParameterMemory(null));
        }

        [Fact]
        public void ConfigurationReadBackFromMemoryKeepsItsValues() {
            IConsistentNode source = Host.NewBlock().ConfigData;
            source.GetValue("Configuration\\Operation Mode").Value = "BLDC_B";
            source.GetValue("Channel 1\\Configuration\\Current Limit").Value = 12.34;
            source.GetValue("Channel 1\\Configuration\\Enable Configurable Low-Pass Filter").Value = true;
            source.GetValue("Channel 1\\Configuration\\Low-Pass Filter Order").Value = "4";
            source.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency").Value = 0x123456;
            source.GetValue("Channel 2\\Configuration\\Chopper Activation Threshold Voltage").Value = 23.3;
            IConsistentNode target = Host.NewBlock().ConfigData;

            // Source values go into memory and are read into a second block that still holds
            // defaults.
            Host.Plugin.ConvertModuleMemToConfigParameters(Host.Plugin.ConvertConfigParametersToModuleMem(source), target);
            // Null memory with a null node must return without throwing.
            Host.Plugin.ConvertModuleMemToConfigParameters(null, null);

            Assert.Equal("BLDC_B", target.GetValue("Configuration\\Operation Mode").Value);
            // 12.34 comes back as 12.3, since the limit is kept to a tenth of an ampere.
            Assert.Equal(12.3, target.GetValue("Channel 1\\Configuration\\Current Limit").Value);
            Assert.Equal(true, target.GetValue("Channel 1\\Configuration\\Enable Configurable Low-Pass Filter").Value);
            Assert.Equal("4", target.GetValue("Channel 1\\Configuration\\Low-Pass Filter Order").Value);
            Assert.Equal(0x123456, target.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency").Value);
            Assert.Equal(23.3, target.GetValue("Channel 2\\Configuration\\Chopper Activation Threshold Voltage").Value);
        }

        [Fact]
        public void MountingReadBackFromMemoryKeepsItsValues() {
            ModuleBlock source = Host.NewBlock();
            source.Properties.GetValue("Mounting Parameters\\Mounting Orientation").Value = "Vertical";
            ModuleBlock target = Host.NewBlock();

            // The value's parent is the Mounting Parameters node; its packed memory then takes the
            // place of the null that NewBlock gives InitMountingParameters.
            IConsistentNode mounting = (IConsistentNode)source.Properties.GetValue("Mounting Parameters\\Mounting Orientation").Parent;
            Host.Plugin.InitMountingParameters(Host.Plugin.ConvertMountingParametersToModuleMem(mounting), target.Properties);

            Assert.Equal("Vertical", target.Properties.GetValue("Mounting Parameters\\Mounting Orientation").Value);
        }

        [Fact]
        public void MeasuredTemperaturesReachTheWorkingView() {
            WorkingNode view = new WorkingNode(Host.NewBlock().ConfigData);
            // The expected values agree with three little-endian signed 16-bit counts of
            // sixteenths of a degree: 0x0198 = 408 gives 25.5, 0xFF5C = -164 gives -10.25, and
            // 0x0001 gives 0.0625.
            RapidProMemoryBlock[] memory = { new RapidProMemoryBlock(0x40, new byte[] { 0x98, 0x01, 0x5C, 0xFF, 0x01, 0x00 }) };

            Host.Plugin.ConvertMeasurementDataToWorkingData(memory, view, "System Monitoring");
            // The assertions run after this call, so null memory must leave the values just read
            // in place.
            Host.Plugin.ConvertMeasurementDataToWorkingData(null, view, "System Monitoring");

            Assert.Equal(25.5, view.GetValue("System Monitoring\\Actual Temperature").Value);
            Assert.Equal(-10.25, view.GetValue("System Monitoring\\Channel 1\\Actual Temperature").Value);
            Assert.Equal(0.0625, view.GetValue("System Monitoring\\Channel 2\\Actual Temperature").Value);
        }

        [Theory]
        [InlineData(12.35, 12.4)]
        [InlineData(60.0, 60.0)]
        public void CurrentLimitIsKeptToATenthOfAnAmpere(double input, double expected) {
            // Pack writes through ref, so memory starts null and Pack must supply the array.
            byte[] memory = null;
            double output = 0;

            DS1768Plugin.PackCurrentLimit(input, ref memory, null);
            DS1768Plugin.TidyCurrentLimit(memory, ref output, null);

            Assert.Equal(expected, output);
        }

        [Theory]
        [InlineData(23.3, 198, 23.3)]
        [InlineData(30.0, 255, 30.0)]
        public void ChopperVoltageIsKeptInStepsOfOneOverEightAndAHalfVolt(double input, byte code, double expected) {
            byte memory = 0;
            double output = 0;

            // The codes match 8.5 steps per volt: 23.3 * 8.5 = 198.05 packs as 198 and 30.0 * 8.5
            // = 255; 198 / 8.5 is about 23.294, yet 23.3 must come back.
            DS1768Plugin.PackChopperVoltage(input, ref memory, null);
            DS1768Plugin.TidyChopperVoltage(memory, ref output, null);

            Assert.Equal((code, expected), (memory, output));
        }

        [Fact]
        public void FrequencyTakesThreeBytes() {
            byte[] memory = null;
            int output = 0;

            DS1768Plugin.PackFrequency(0x123456, ref memory, null);
            // Tidy gets four bytes; the trailing 0xFF would change the result if a fourth were
            // read.
            DS1768Plugin.TidyFrequency(new byte[] { 0x56, 0x34, 0x12, 0xFF }, ref output, null);

            Assert.Equal(new byte[] { 0x56, 0x34, 0x12 }, memory);
            Assert.Equal(0x123456, output);
        }

        [Fact]
        public void TemperatureBelowZeroIsPackedSigned() {
            byte[] memory = null;

            DS1768Plugin.PackActualTemperature(-10.25, ref memory, null);

            // -10.25 is -164 sixteenths, 0xFF5C in two's complement, low byte first, as the
            // temperature read test expects.
            Assert.Equal(new byte[] { 0x5C, 0xFF }, memory);
        }

        [Fact]
        public void OperationModeItemsAreCodedAsEnumOperationMode() {
            IConsistentValue mode = Host.NewBlock().ConfigData.GetValue("Configuration\\Operation Mode");

            foreach (EnumOperationMode operationMode in Enum.GetValues<EnumOperationMode>()) {
                byte code = 0xFF;
                string item = null;
                // Each mode's enum number must be its index in the Operation Mode items; a name
                // missing from them gets -1 from IndexOf and cannot match.
                CommonModifier.PackStringItem(operationMode.ToString(), ref code, mode);
                CommonModifier.TidyStringItem((byte)operationMode, ref item, mode);
                Assert.Equal(((byte)operationMode, operationMode.ToString()), (code, item));
            }
        }
    }
}
