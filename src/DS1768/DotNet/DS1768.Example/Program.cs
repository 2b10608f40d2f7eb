/*
 * Loads DS1768.dll from the application directory, picks the type marked as a module block plugin
 * and drives it through its host interfaces. Main builds a ModuleBlock for the given variant, lets
 * the plugin fill defaults, mounting parameters and the config element in that order, then wraps
 * ConfigData in a WorkingNode so each PATH=VALUE argument goes through Edit. Print walks the
 * edited tree, and the config and mounting parameters are then converted to memory blocks printed
 * as hex bytes by address.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace torneTec.HostCoreServer.HWSystem.Plugin.Example {

    /// <summary>
    /// A short example host: loads the DS1768 plugin, sets up one module block, applies edits and prints the result.
    /// Usage: VARIANT [unit] [PATH=VALUE ...]
    /// </summary>
    public static class Program {
        /// <summary>
        /// Runs the example host.
        /// </summary>
        public static void Main(string[] args) {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "DS1768.dll"));
            // First throws if no type in the assembly carries the attribute with
            // PluginType.ModuleBlockPlugin.
            Type pluginType = assembly.GetTypes().First(type => type.GetCustomAttribute<HWSystemPluginAttribute>()?.Type == PluginType.ModuleBlockPlugin);
            object plugin = Activator.CreateInstance(pluginType);
            Console.WriteLine(pluginType.GetCustomAttribute<HWSystemPluginAttribute>().Name + ", requires host " + ((IVersionCompare)plugin).RequiredVersion);

            uint variant = uint.Parse(args[0]);
            // The optional second argument "unit" marks the module as not single, and shifts the
            // edits to start at the third argument.
            bool inUnit = args.Length > 1 && args[1] == "unit";
            ModuleBlock block = new ModuleBlock { ModulePosition = new ModulePosition { Variant = variant, IsSingleUnit = !inUnit } };
            ((ConsistentNode)block.Properties).Add(new ConsistentValue("Variant", variant));
            ((IHWModulePlugin)plugin).SetDefaultValues(block.ConfigData, block.ModulePosition);
            IConfigPluginBase configPlugin = (IConfigPluginBase)plugin;
            configPlugin.InitMountingParameters(null, block.Properties);
            configPlugin.InitConfigElement(block);

            WorkingNode view = new WorkingNode(block.ConfigData);
            foreach (string edit in args.Skip(inUnit ? 2 : 1)) {
                // Splitting at the first '=' only, so "A=B=C" edits path A with the value "B=C".
                Edit(view, edit.Split('=', 2));
            }

            Print(view, "");
            IConsistentNode mounting = block.Properties.OfType<IConsistentNode>().First(node => node.Name == "Mounting Parameters");
            foreach (RapidProMemoryBlock memory in configPlugin.ConvertConfigParametersToModuleMem(block.ConfigData).Concat(configPlugin.ConvertMountingParametersToModuleMem(mounting))) {
                Console.WriteLine("0x{0:X2}: {1}", memory.Address, BitConverter.ToString(memory.Data).Replace('-', ' '));
            }
        }

        private static void Edit(IWorkingNode view, string[] edit) {
            IWorkingValue value = view.GetValue(edit[0]);
            string[] items = (value?.ConsistentElement as IConsistentValue)?.Items;
            if (value == null) {
                Console.WriteLine("refused: no value at " + edit[0]);
            }
            else if (value.ReadOnly) {
                Console.WriteLine("refused: " + edit[0] + " is read-only");
            }
            else if (items.Length > 0 && !items.Contains(edit[1])) {
                Console.WriteLine("refused: " + edit[1] + " is none of the items of " + edit[0] + ": " + string.Join(", ", items));
            }
            else {
                // The text is converted to the runtime type of the current value using invariant
                // culture, so "1.5" parses the same on any locale.
                value.Value = Convert.ChangeType(edit[1], value.Value.GetType(), CultureInfo.InvariantCulture);
                value.Check();
                if (value.Invalid) {
                    Console.WriteLine(edit[0] + " = " + edit[1] + " is out of range " + value.Range);
                }
            }
        }

        private static void Print(IWorkingNode node, string path) {
            foreach (IWorkingElement element in node) {
                if (element is IWorkingValue value) {
                    Console.WriteLine("{0}{1} = {2}{3}{4}{5}", path, value.Name, value.Value, value.ReadOnly ? ", read-only" : "", value.Range != null ? ", range " + value.Range : "", value.Invalid ? ", invalid" : "");
                }
                else {
                    // Child paths are joined with a backslash, so a value Speed under node Drive
                    // prints as "Drive\Speed = ...".
                    Print((IWorkingNode)element, path + element.Name + "\\");
                }
            }
        }
    }
}
