// Stand-in for the torneTec HostCoreServer plugin data manager: reads a plugin's parameter definitions and builds
// its trees from them. Only what the DS1768 plugin uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer.HWSystem.Plugin {

    /// <summary>
    /// Builds a plugin's trees from its parameter definitions: one resource per group, one line per value,
    /// "path;modifier;default;address;accessibility;items;actions".
    /// </summary>
    public class PluginDataManager {
        private readonly ResourceManager resources;
        private readonly Type[] pluginTypes;

        /// <summary>
        /// Creates the data manager of the calling plugin over its definitions; modifiers and actions are found on
        /// the plugin's classes and on CommonModifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PluginDataManager(string identifier, ResourceManager resources) {
            this.resources = resources;
            pluginTypes = Assembly.GetCallingAssembly().GetTypes().Append(typeof(CommonModifier)).ToArray();
        }

        private IEnumerable<ParameterDefinition> Definitions(string group) {
            foreach (string line in resources.GetString(group).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
                yield return new ParameterDefinition(line.Split(';'), FindMethod);
            }
        }

        private MethodInfo FindMethod(string name) {
            return pluginTypes.Select(type => type.GetMethod(name, BindingFlags.Public | BindingFlags.Static)).First(method => method != null);
        }

        /// <summary>
        /// Binds each definition of the group at its path below the node, creating the nodes and values that are
        /// missing; a value already there keeps its value.
        /// </summary>
        public void AttachParameters(IConsistentNode node, string group, uint variantNo) {
            foreach (ParameterDefinition definition in Definitions(group)) {
                ConsistentNode parent = (ConsistentNode)node;
                string[] names = definition.Path.Split('\\');
                foreach (string name in names.SkipLast(1)) {
                    parent = parent.GetOrAddNode(name);
                }
                if (!parent.TryGetValue(names[^1], out IConsistentValue value)) {
                    value = parent.Add(new ConsistentValue(names[^1], definition.Default) { ReadOnly = !definition.Access.HasFlag(ParameterAccessibility.WRITABLE) });
                }
                ((ConsistentValue)value).Definition = definition;
            }
        }

        /// <summary>
        /// Binds each definition of the group below the node; the name is not used by this stand-in.
        /// </summary>
        public void AttachParameters(IConsistentNode node, string name, string group, uint variantNo) {
            AttachParameters(node, group, variantNo);
        }

        /// <summary>
        /// The parent's child node of the given name, created if missing.
        /// </summary>
        public IConsistentNode EnsureSetupStructure(IConsistentNode parent, string name, string group, uint variantNo) {
            return ((ConsistentNode)parent).GetOrAddNode(name);
        }

        /// <summary>
        /// The parent's child node of the given name, created if missing.
        /// </summary>
        public IConsistentNode EnsureVersionSetupStructure(IConsistentNode parent, string name, string group, uint variantNo, NodeMigrateInfo migrateInfo) {
            return EnsureSetupStructure(parent, name, group, variantNo);
        }

        /// <summary>
        /// A new tree holding the group's values at their defaults, below a node named for the group.
        /// </summary>
        public IConsistentNode GenerateParameters(string group, uint variantNo) {
            ConsistentNode root = new ConsistentNode(group);
            AttachParameters(root.GetOrAddNode(group), group, variantNo);
            return root;
        }

        /// <summary>
        /// The memory description of the group's values of the given access.
        /// </summary>
        public RapidProMemoryBlock[] GenerateMemoryMap(string group, ParameterAccessibility access, uint variantNo) {
            return PluginAssistance.CumulateMemory(GenerateParameters(group, variantNo), false, access);
        }

        // Host bookkeeping (plugin texts, inversion access, migration versions) that no DS1768 result reads.

        /// <summary>
        /// Updates the plugin's text values of the module block.
        /// </summary>
        public void UpdatePluginTextValues(IModuleBlock moduleBlock, bool isSingleUnit) {
        }

        /// <summary>
        /// Updates the inversion access of the module block.
        /// </summary>
        public void UpdateInversionAccess(IModuleBlock moduleBlock, uint variantNo) {
        }

        /// <summary>
        /// Records the migration versions of the module block.
        /// </summary>
        public static void UpdateConfigMigrateVersion(IModuleBlock moduleBlock, PluginMigrateTable migrateTable) {
        }
    }

    /// <summary>
    /// One parameter definition: where the value stands, how it is packed into memory and which actions it runs.
    /// </summary>
    internal class ParameterDefinition {
        private readonly MethodInfo pack;
        private readonly MethodInfo tidy;
        private readonly MethodInfo[] actions;

        internal ParameterDefinition(string[] fields, Func<string, MethodInfo> findMethod) {
            Path = fields[0];
            pack = findMethod("Pack" + fields[1]);
            tidy = findMethod("Tidy" + fields[1]);
            Default = Convert.ChangeType(fields[2], pack.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture);
            Address = fields[3].Length > 0 ? Convert.ToUInt32(fields[3], 16) : null;
            Access = Enum.Parse<ParameterAccessibility>(fields[4]);
            Items = fields[5].Split(',', StringSplitOptions.RemoveEmptyEntries);
            actions = fields[6].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(findMethod).ToArray();
        }

        internal string Path { get; }

        internal object Default { get; }

        internal uint? Address { get; }

        internal ParameterAccessibility Access { get; }

        internal string[] Items { get; }

        internal byte[] Pack(IConsistentValue value) {
            object[] arguments = { value.Value, null, value };
            pack.Invoke(null, arguments);
            return arguments[1] as byte[] ?? new[] { (byte)arguments[1] };
        }

        internal object Tidy(byte[] memory, IConsistentValue value) {
            object input = tidy.GetParameters()[0].ParameterType == typeof(byte) ? memory[0] : memory;
            object[] arguments = { input, value.Value, value };
            tidy.Invoke(null, arguments);
            return arguments[1];
        }

        internal void RunActions(IWorkingValue sender, ActionTarget target) {
            foreach (MethodInfo action in actions.Where(action => action.GetCustomAttribute<ActionAttribute>().Target == target)) {
                action.Invoke(null, new object[] { sender, new ActionEventArgs() });
            }
        }
    }
}
