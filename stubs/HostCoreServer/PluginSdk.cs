// Stand-in for the torneTec HostCoreServer plugin SDK: only the types and members that the DS1768 plugin and its
// example host use. The real host can't be had.
using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelActions {

    /// <summary>
    /// When the host runs an action: when the working value is created, or after each change of its value.
    /// </summary>
    public enum ActionTarget {
        Getter,
        Any
    }

    /// <summary>
    /// Marks a plugin method as an action that the host runs on a working value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute {
        /// <summary>
        /// Marks the method as an action run at the given target.
        /// </summary>
        public ActionAttribute(ActionTarget target) {
            Target = target;
        }

        /// <summary>
        /// When the host runs the action.
        /// </summary>
        public ActionTarget Target { get; }
    }

    /// <summary>
    /// The arguments of an action.
    /// </summary>
    public class ActionEventArgs : EventArgs {
    }
}

namespace torneTec.HostCoreServer.HWSystem.Plugin {

    /// <summary>
    /// The kinds of HWSystem plugins.
    /// </summary>
    public enum PluginType {
        ModuleBlockPlugin
    }

    /// <summary>
    /// Marks the class that the host creates as a HWSystem plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HWSystemPluginAttribute : Attribute {
        /// <summary>
        /// Marks the class as a plugin of the given name and type.
        /// </summary>
        public HWSystemPluginAttribute(string name, string description, PluginType type) {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// The plugin's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The plugin's type.
        /// </summary>
        public PluginType Type { get; }
    }

    /// <summary>
    /// The module's part of a module block plugin.
    /// </summary>
    public interface IHWModulePlugin {
        /// <summary>
        /// Initializes the module from its inventory data.
        /// </summary>
        HWModuleInitParameter InitHWModule(IHWModule module, HWModuleInitParameter inventoryData);

        /// <summary>
        /// Sets the model values of the configuration tree.
        /// </summary>
        void SetDefaultValues(IConsistentNode configurationData, ModulePosition position);
    }

    /// <summary>
    /// The configuration and mounting part of a module block plugin.
    /// </summary>
    public interface IConfigPluginBase {
        /// <summary>
        /// Returns the memory description of the configuration values.
        /// </summary>
        RapidProMemoryBlock[] GetConfigParameterMemory(IGeneralConfigBlock moduleBlock);

        /// <summary>
        /// Builds the configuration of a module block.
        /// </summary>
        void InitConfigElement(IModuleBlock moduleBlock);

        /// <summary>
        /// Converts the configuration values to module memory.
        /// </summary>
        RapidProMemoryBlock[] ConvertConfigParametersToModuleMem(IConsistentNode configData);

        /// <summary>
        /// Converts module memory to the configuration values.
        /// </summary>
        void ConvertModuleMemToConfigParameters(RapidProMemoryBlock[] rapidProMem, IConsistentNode configData);

        /// <summary>
        /// Returns the memory description of the mounting values.
        /// </summary>
        RapidProMemoryBlock[] GetMountingParameterMemory(IConsistentNode HWModuleProperties);

        /// <summary>
        /// Converts the mounting values to module memory.
        /// </summary>
        RapidProMemoryBlock[] ConvertMountingParametersToModuleMem(IConsistentNode mountingData);

        /// <summary>
        /// Builds the mounting values of a module block from its memory.
        /// </summary>
        void InitMountingParameters(RapidProMemoryBlock[] memory, IConsistentNode HWModuleProperties);
    }

    /// <summary>
    /// The measurement part of a module block plugin.
    /// </summary>
    public interface IMeasurementDataPluginBase {
        /// <summary>
        /// Returns the memory of a measurement action.
        /// </summary>
        RapidProMemoryBlock[] GetMeasurementActionMemory(IHWChannel channel, string measurementType, ModulePosition position);

        /// <summary>
        /// Updates the memory of a measurement action.
        /// </summary>
        RapidProMemoryBlock[] UpdateMeasurementActionMemory(IHWChannel channel, RapidProMemoryBlock[] memoryBlock, string measurementType, bool enable, ModulePosition position);

        /// <summary>
        /// Returns the memory description of the measurement data.
        /// </summary>
        RapidProMemoryBlock[] GetMeasurementDataMemory(IHWChannel channel, string measurementType, ModulePosition position);

        /// <summary>
        /// Converts measured data to working data.
        /// </summary>
        void ConvertMeasurementDataToWorkingData(RapidProMemoryBlock[] rapidProMem, IWorkingNode node, string measurementType);
    }

    /// <summary>
    /// The host version a plugin needs.
    /// </summary>
    public interface IVersionCompare {
        /// <summary>
        /// The host version the plugin needs.
        /// </summary>
        string RequiredVersion { get; }
    }

    /// <summary>
    /// Initialization data of a module.
    /// </summary>
    public class HWModuleInitParameter {
    }

    /// <summary>
    /// A hardware module.
    /// </summary>
    public interface IHWModule {
    }

    /// <summary>
    /// A channel of a hardware module.
    /// </summary>
    public interface IHWChannel {
    }

    /// <summary>
    /// Where a module sits: its variant, and whether it is a single unit.
    /// </summary>
    public class ModulePosition {
        /// <summary>
        /// The module's variant number.
        /// </summary>
        public uint Variant { get; set; }

        /// <summary>
        /// Whether the module is a single unit rather than part of a unit.
        /// </summary>
        public bool IsSingleUnit { get; set; }
    }

    /// <summary>
    /// A block with a configuration tree.
    /// </summary>
    public interface IGeneralConfigBlock {
        /// <summary>
        /// The root of the configuration tree.
        /// </summary>
        IConsistentNode ConfigData { get; }
    }

    /// <summary>
    /// A module block: its configuration, properties and position.
    /// </summary>
    public interface IModuleBlock : IGeneralConfigBlock {
        /// <summary>
        /// The module's properties.
        /// </summary>
        IConsistentNode Properties { get; }

        /// <summary>
        /// Where the module sits.
        /// </summary>
        ModulePosition ModulePosition { get; }
    }

    /// <summary>
    /// A module block as the host holds it.
    /// </summary>
    public class ModuleBlock : IModuleBlock {
        /// <summary>
        /// The root of the configuration tree.
        /// </summary>
        public IConsistentNode ConfigData { get; } = new ConsistentNode("ConfigData");

        /// <summary>
        /// The module's properties.
        /// </summary>
        public IConsistentNode Properties { get; set; } = new ConsistentNode("Properties");

        /// <summary>
        /// Where the module sits.
        /// </summary>
        public ModulePosition ModulePosition { get; set; } = new ModulePosition();
    }

    /// <summary>
    /// A block of module memory: its address and its bytes.
    /// </summary>
    public class RapidProMemoryBlock {
        /// <summary>
        /// Creates a block of the given bytes at the given address.
        /// </summary>
        public RapidProMemoryBlock(uint address, byte[] data) {
            Address = address;
            Data = data;
        }

        /// <summary>
        /// The address of the first byte.
        /// </summary>
        public uint Address { get; }

        /// <summary>
        /// The bytes.
        /// </summary>
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// How a value in module memory may be accessed.
    /// </summary>
    [Flags]
    public enum ParameterAccessibility {
        READABLE = 1,
        WRITABLE = 2
    }

    /// <summary>
    /// The codes of a checkmark in module memory.
    /// </summary>
    public enum EnumOnOff : byte {
        false_,
        true_
    }

    /// <summary>
    /// Migration info of one kind of node.
    /// </summary>
    public class NodeMigrateInfo {
        /// <summary>
        /// Creates the migration info of the given version and migration.
        /// </summary>
        public NodeMigrateInfo(int version, string migration) {
        }
    }

    /// <summary>
    /// The migration infos of a plugin's nodes.
    /// </summary>
    public class PluginMigrateTable {
        /// <summary>
        /// Creates the table from the migration infos of each kind of node.
        /// </summary>
        public PluginMigrateTable(NodeMigrateInfo moduleBlock, NodeMigrateInfo channel, NodeMigrateInfo port, NodeMigrateInfo portGroup, NodeMigrateInfo mountingParameters) {
            MountingParameters = mountingParameters;
        }

        /// <summary>
        /// The migration info of the mounting parameters.
        /// </summary>
        public NodeMigrateInfo MountingParameters { get; }
    }

    /// <summary>
    /// The host's table of the host version each plugin needs.
    /// </summary>
    public static class RequiredVersionTable {
        private static readonly Dictionary<string, string> versions = new Dictionary<string, string> {
            { "DS1768", "5.1.0" }
        };

        /// <summary>
        /// Returns the host version the plugin of the given identifier needs.
        /// </summary>
        public static string GetVersionInfo(string identifier) {
            return versions.GetValueOrDefault(identifier);
        }
    }
}
