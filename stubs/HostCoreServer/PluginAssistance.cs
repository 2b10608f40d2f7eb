// Stand-in for the torneTec HostCoreServer plugin helpers: module memory to and from a plugin's values, and the
// host's common modifiers. Only what the DS1768 plugin uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.HWSystem.Plugin {

    /// <summary>
    /// Helpers the host offers its plugins.
    /// </summary>
    public static class PluginAssistance {
        /// <summary>
        /// The Variant value of the module's properties, 0 where there is none.
        /// </summary>
        public static uint ExtractVariantNo(IConsistentNode properties) {
            return properties.TryGetValue("Variant", out IConsistentValue variant) ? Convert.ToUInt32(variant.Value) : 0;
        }

        /// <summary>
        /// Copies each value of the source to the same path in the target, creating what the target lacks.
        /// </summary>
        public static void SynchronizeCoreValues(IConsistentNode source, IConsistentNode target) {
            foreach (IConsistentElement element in source) {
                if (element is IConsistentNode node) {
                    SynchronizeCoreValues(node, ((ConsistentNode)target).GetOrAddNode(node.Name));
                }
                else if (target.TryGetValue(element.Name, out IConsistentValue value)) {
                    value.Value = ((IConsistentValue)element).Value;
                }
                else {
                    ConsistentValue sourceValue = (ConsistentValue)element;
                    ((ConsistentNode)target).Add(new ConsistentValue(sourceValue.Name, sourceValue.Value) { Definition = sourceValue.Definition, ReadOnly = sourceValue.ReadOnly });
                }
            }
        }

        /// <summary>
        /// The values below the node that have an address and the given access, packed by their modifiers (zeros
        /// where withValues is false), merged into blocks of adjacent addresses, in address order.
        /// </summary>
        public static RapidProMemoryBlock[] CumulateMemory(IConsistentNode node, bool withValues, ParameterAccessibility access) {
            List<RapidProMemoryBlock> blocks = new List<RapidProMemoryBlock>();
            foreach (ConsistentValue value in Values(node).Where(value => value.Definition?.Address != null && value.Definition.Access.HasFlag(access)).OrderBy(value => value.Definition.Address)) {
                uint address = value.Definition.Address.Value;
                byte[] data = value.Definition.Pack(value);
                if (!withValues) {
                    data = new byte[data.Length];
                }
                RapidProMemoryBlock last = blocks.LastOrDefault();
                if (last != null && last.Address + last.Data.Length == address) {
                    last.Data = last.Data.Concat(data).ToArray();
                }
                else {
                    blocks.Add(new RapidProMemoryBlock(address, data));
                }
            }
            return blocks.ToArray();
        }

        /// <summary>
        /// Writes the values below the node that the memory holds, each then running its Any actions in transfer mode.
        /// </summary>
        public static void UpdateSetupParameters(RapidProMemoryBlock[] memory, IConsistentNode node) {
            foreach (ConsistentValue value in Values(node)) {
                Update(memory, new WorkingValue(value, null));
            }
        }

        /// <summary>
        /// Writes the working node's own values that the memory holds.
        /// </summary>
        public static void UpdateMonitoringParameters(RapidProMemoryBlock[] memory, IWorkingNode workingNode) {
            foreach (IWorkingValue value in workingNode.OfType<IWorkingValue>()) {
                Update(memory, value);
            }
        }

        private static void Update(RapidProMemoryBlock[] memory, IWorkingValue workingValue) {
            ConsistentValue value = (ConsistentValue)workingValue.ConsistentElement;
            uint? address = value.Definition?.Address;
            if (memory == null || address == null) {
                return;
            }
            int length = value.Definition.Pack(value).Length;
            RapidProMemoryBlock block = memory.FirstOrDefault(candidate => candidate.Address <= address && address + length <= candidate.Address + candidate.Data.Length);
            if (block != null) {
                workingValue.Value = value.Definition.Tidy(block.Data.Skip((int)(address - block.Address)).Take(length).ToArray(), value);
            }
        }

        private static IEnumerable<ConsistentValue> Values(IConsistentNode node) {
            return node.SelectMany(element => element is IConsistentNode child ? Values(child) : new[] { (ConsistentValue)element });
        }
    }

    /// <summary>
    /// The host's modifiers that plugins share.
    /// </summary>
    public static class CommonModifier {
        /// <summary>
        /// Packs a checkmark as its EnumOnOff code.
        /// </summary>
        public static void PackCheckmark(bool input, ref byte output, IConsistentValue actualValue) {
            output = (byte)(input ? EnumOnOff.true_ : EnumOnOff.false_);
        }

        /// <summary>
        /// Reads a checkmark from its EnumOnOff code.
        /// </summary>
        public static void TidyCheckmark(byte input, ref bool output, IConsistentValue actualValue) {
            output = input == (byte)EnumOnOff.true_;
        }

        /// <summary>
        /// Packs a choice as the index of the item in the value's items.
        /// </summary>
        public static void PackStringItem(string input, ref byte output, IConsistentValue actualValue) {
            output = (byte)Array.IndexOf(actualValue.Items, input);
        }

        /// <summary>
        /// Reads a choice from the index of the item in the value's items.
        /// </summary>
        public static void TidyStringItem(byte input, ref string output, IConsistentValue actualValue) {
            output = actualValue.Items[input];
        }
    }
}
