/*
 * Builds set-up DS1768 module blocks for the tests by calling one shared plugin in a fixed order.
 */
namespace torneTec.HostCoreServer.HWSystem.Plugin.Tests {

    /// <summary>
    /// Sets up DS1768 module blocks as the host does.
    /// </summary>
    internal static class Host {
        internal static readonly DS1768Plugin Plugin = new DS1768Plugin();

        internal static ModuleBlock NewBlock(bool isSingleUnit = true) {
            // Without the Variant property added next, InitConfigElement builds nothing, as
            // PluginTests shows with an empty block.
            ModuleBlock block = new ModuleBlock { ModulePosition = new ModulePosition { Variant = 1, IsSingleUnit = isSingleUnit } };
            ((ConsistentNode)block.Properties).Add(new ConsistentValue("Variant", 1u));
            Plugin.SetDefaultValues(block.ConfigData, block.ModulePosition);
            Plugin.InitMountingParameters(null, block.Properties);
            Plugin.InitConfigElement(block);
            return block;
        }
    }
}
