/*
 * Checks how the host finds and creates the plugin and what each set-up call builds: configuration
 * and monitoring values, defaults, mounting values and the memory maps for mounting and
 * monitoring, including the calls that build nothing.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace torneTec.HostCoreServer.HWSystem.Plugin.Tests {

    public class PluginTests {
        private static readonly ModulePosition position = new ModulePosition { Variant = 1 };

        [Fact]
        public void HostFindsCreatesAndVersionsThePlugin() {
            // Single fails unless exactly one type carries the plugin attribute with the module
            // block type, and Activator needs a parameterless constructor on it.
            Type pluginType = typeof(DS1768Plugin).Assembly.GetTypes().Single(type => type.GetCustomAttribute<HWSystemPluginAttribute>()?.Type == PluginType.ModuleBlockPlugin);

            IVersionCompare plugin = (IVersionCompare)Activator.CreateInstance(pluginType);

            Assert.Equal("5.1.0", plugin.RequiredVersion);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InitConfigElementBuildsConfigurationAndMonitoring(bool isSingleUnit) {
            IConsistentNode config = Host.NewBlock(isSingleUnit).ConfigData;

            Assert.Equal("SFB", config.GetValue("Configuration\\Operation Mode").Value);
            Assert.Equal(22.0, config.GetValue("Channel 2\\Configuration\\Chopper Deactivation Threshold Voltage").Value);
            Assert.Equal(0.0, config.GetValue("System Monitoring\\Channel 2\\Actual Temperature").Value);
            // Output Voltage Range is read-only exactly when the block is not a single unit.
            Assert.Equal(!isSingleUnit, config.GetValue("Configuration\\Output Voltage Range").ReadOnly);
        }

        [Fact]
        public void SetDefaultValuesResetsSystemMonitoring() {
            ConsistentNode config = new ConsistentNode("ConfigData");
            // A stale 42.0 in the monitoring node checks that defaults overwrite existing values,
            // and the channel values must be added.
            config.GetOrAddNode("System Monitoring").Add(new ConsistentValue("Actual Temperature", 42.0));

            Host.Plugin.SetDefaultValues(config, position);

            Assert.Equal(0.0, config.GetValue("System Monitoring\\Actual Temperature").Value);
            Assert.Equal(0.0, config.GetValue("System Monitoring\\Channel 1\\Actual Temperature").Value);
        }

        [Fact]
        public void InitMountingParametersBuildsMountingValuesAndTheirMemoryMap() {
            ModuleBlock block = Host.NewBlock();

            Assert.Equal("Horizontal", block.Properties.GetValue("Mounting Parameters\\Mounting Orientation").Value);
            RapidProMemoryBlock memory = Assert.Single(Host.Plugin.GetMountingParameterMemory(block.Properties));
            // One byte at 0x50, zero because the map carries no values.
            Assert.Equal(0x50u, memory.Address);
            Assert.Equal(new byte[1], memory.Data);
        }

        [Fact]
        public void GetMeasurementDataMemoryMapsSystemMonitoring() {
            RapidProMemoryBlock memory = Assert.Single(Host.Plugin.GetMeasurementDataMemory(null, "System Monitoring", position));

            Assert.Equal(0x40u, memory.Address);
            // Six zero bytes at 0x40, the size of the three temperatures read in MemoryTests.
            Assert.Equal(new byte[6], memory.Data);
        }

        [Fact]
        public void WithoutBlockVariantOrMonitoringTypeNothingIsBuiltOrMapped() {
            ModuleBlock block = new ModuleBlock();

            Host.Plugin.InitConfigElement(null);
            // The block has no Variant property, so nothing is built; a null block must not throw.
            Host.Plugin.InitConfigElement(block);

            Assert.Empty(block.ConfigData);
            Assert.Null(Host.Plugin.GetMountingParameterMemory(block.Properties));
            // A channel, another type or a null type each gives no map.
            Assert.Null(Host.Plugin.GetMeasurementDataMemory(new Channel(), "System Monitoring", position));
            Assert.Null(Host.Plugin.GetMeasurementDataMemory(null, "Direct", position));
            Assert.Null(Host.Plugin.GetMeasurementDataMemory(null, null, position));
        }

        /// <summary>
        /// An empty channel, used only to pass a non-null channel.
        /// </summary>
        private class Channel : IHWChannel {
        }
    }
}
