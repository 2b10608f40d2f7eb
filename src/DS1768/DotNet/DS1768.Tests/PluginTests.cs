using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace torneTec.HostCoreServer.HWSystem.Plugin.Tests {

    public class PluginTests {
        [Fact]
        public void HostFindsCreatesAndVersionsThePlugin() {
            Type pluginType = typeof(DS1768Plugin).Assembly.GetTypes().Single(type => type.GetCustomAttribute<HWSystemPluginAttribute>()?.Type == PluginType.ModuleBlockPlugin);

            IVersionCompare plugin = (IVersionCompare)Activator.CreateInstance(pluginType);

            Assert.Equal("5.1.0", plugin.RequiredVersion);
        }
    }
}
