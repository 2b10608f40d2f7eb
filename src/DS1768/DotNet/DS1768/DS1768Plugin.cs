using System;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer.HWSystem.Plugin {

    [HWSystemPlugin("Module block plugin", "Description", PluginType.ModuleBlockPlugin)]
    public class DS1768Plugin : IHWModulePlugin, IConfigPluginBase, IMeasurementDataPluginBase, IVersionCompare {
        /// <summary>
        /// Key for both the plugin data and the required version lookup; changing it changes both.
        /// </summary>
        private const string IDENTIFIER = "DS1768";
        /// <summary>
        /// Display text for the Current Limit range. It must match the MinMaxDoubleRange bounds
        /// used for the same modes in this class.
        /// </summary>
        private const string SMALL_RANGE = "5.0A .. 30.0A";
        private const string BIG_RANGE = "5.0A .. 60.0A";


        // This readonly field helps us manage plugin data.
        private readonly PluginDataManager dataManager;

        /// <summary>
        /// Creates the plugin and its data manager.
        /// </summary>
        public DS1768Plugin() {
            dataManager = new PluginDataManager(IDENTIFIER, DS1768ResX.ResourceManager);
        }

        /// <summary>
        /// Getting the required version for current plug-in
        /// </summary>
        public string RequiredVersion {
            get {
                // Looked up on every read; nothing is cached.
                return RequiredVersionTable.GetVersionInfo(IDENTIFIER);
            }
        }

        /// <summary>
        /// Plugin method: called by HWSystem for IHWModulePlugin.
        /// No initialization parameters are provided for this module.
        /// </summary>
        /// <param name="module">Interface pointer to the IHWModule.</param>
        /// <param name="inventoryData">Contains inventory data of the module block (scanned from the device).</param>
        /// <returns>Always null.</returns>
        public HWModuleInitParameter InitHWModule(IHWModule module, HWModuleInitParameter inventoryData) {
            // The module needs no init parameters, so inventoryData is not used.
            return null;
        }

        /// <summary>
        /// Sets the model values of the configuration tree.
        /// Plugin method: called by HWSystem for IHWModulePlugin.
        /// </summary>
        /// <param name="configurationData">Stores the root node of the configuration data.</param>
        /// <param name="position">Position of the module (channel number, submodule number, and so on)</param>
        public void SetDefaultValues(IConsistentNode configurationData, ModulePosition position) {
            // Defaults come from the System Monitoring parameters of this position's variant.
            PluginAssistance.SynchronizeCoreValues(this.dataManager.GenerateParameters("System Monitoring", position.Variant), configurationData);
        }

        /// <summary>
        /// This method is the interface method for IMeasurementDataPluginBase.
        /// This module has no measurement action memory.
        /// </summary>
        /// <param name="channel">The channel the measured value belongs to.</param>
        /// <param name="measurementType">Name of the measurement type of the measurement action .</param>
        /// <param name="position">Position of the module (channel number, submodule number, and so on)</param>
        /// <returns>Always null.</returns>
        public RapidProMemoryBlock[] GetMeasurementActionMemory(IHWChannel channel, string measurementType, ModulePosition position) {
            return null;
        }

        /// <summary>
        /// This method is the interface method for IMeasurementDataPluginBase.
        /// This module has no measurement action memory.
        /// </summary>
        /// <param name="channel">The channel the measured value belongs to.</param>
        /// <param name="memoryBlock">The memory array for getting new memory blocks.</param>
        /// <param name="measurementType">Name of the measurement type of the measurement action .</param>
        /// <param name="enable">Enables or disables the measurement.</param>
        /// <param name="position">Position of the module (channel number, submodule number, and so on)</param>
        /// <returns>Always null.</returns>
        public RapidProMemoryBlock[] UpdateMeasurementActionMemory(IHWChannel channel, RapidProMemoryBlock[] memoryBlock, string measurementType, bool enable, ModulePosition position) {
            return null;
        }

        /// <summary>
        /// This method is the interface method for IMeasurementDataPluginBase.
        /// Returns the memory description of the measurement data.
        /// </summary>
        /// <param name="channel">The channel the measured value belongs to.</param>
        /// <param name="measurementType">Name of the measurement type of the measurement action .</param>
        /// <param name="position">Position of the module (channel number, submodule number, and so on)</param>
        /// <returns>The byte array that represents the memory description (in the order of adress).</returns>
        public RapidProMemoryBlock[] GetMeasurementDataMemory(IHWChannel channel, string measurementType, ModulePosition position) {
            if (measurementType == null) {
                // return null for direct measurement.
                return null;
            }

            // Only module-level System Monitoring (no channel) has data memory. Every other
            // combination returns null.
            if (measurementType == "System Monitoring" && channel == null) {
                // Memory is generated for the current variant's readable System Monitoring
                // parameters.
                return PluginAssistance.CumulateMemory(dataManager.GenerateParameters("System Monitoring", position.Variant), false, ParameterAccessibility.READABLE);
            }

            return null;
        }

        /// <summary>
        /// This method is the interface method for IMeasurementDataPluginBase.
        /// Converts the measured data to WorkingData.
        /// </summary>
        /// <param name="rapidProMem">The byte array of the measured value.</param>
        /// <param name="node">The channel the measured value belongs to.</param>
        /// <param name="measurementType">Name of the measurement type of the measurement action .</param>
        public void ConvertMeasurementDataToWorkingData(RapidProMemoryBlock[] rapidProMem, IWorkingNode node, string measurementType) {
            // Any null argument means there is nothing to convert, so the call is ignored.
            if (rapidProMem == null || node == null || measurementType == null) {
                return;
            }

            // Updates the module monitoring node first, then every child whose name starts with
            // "Channel". Other children are not updated.
            if (measurementType == "System Monitoring" && node.TryGetNode("System Monitoring", out IWorkingNode monitoringNode)) {
                PluginAssistance.UpdateMonitoringParameters(rapidProMem, monitoringNode);
                foreach (IWorkingElement workingElement in monitoringNode) {
                    if (workingElement.Name.StartsWith("Channel")) {
                        PluginAssistance.UpdateMonitoringParameters(rapidProMem, (IWorkingNode)workingElement);
                    }
                }
            }
        }

        /// <summary>
        /// Obtains the memory descriptions of all configuration values of the module block and collects them. 
        /// </summary>
        /// <param name="moduleBlock">Contains the RCPHIL model of the module.</param>
        /// <returns>Byte array of the collected memory blocks. If the returned array is empty or null, there are no configuration values for this module block.</returns>
        public RapidProMemoryBlock[] GetConfigParameterMemory(IGeneralConfigBlock moduleBlock) {
            if (moduleBlock != null) {
                // Read direction: readable parameters. ConvertConfigParametersToModuleMem uses
                // writable ones for the opposite direction.
                return PluginAssistance.CumulateMemory(moduleBlock.ConfigData, false, ParameterAccessibility.READABLE);
            }

            return null;
        }

        /// <summary>
        /// Gets triggered when the block gets initialized.
        /// </summary>
        /// <param name="moduleBlock">Contains the RCPHIL model of the module.</param>
        public void InitConfigElement(IModuleBlock moduleBlock) {
            if (moduleBlock == null) {
                return;
            }

            uint variantNo;
            // A variant number of 0 means none could be read, and then nothing is attached to the
            // block.
            if ((variantNo = PluginAssistance.ExtractVariantNo(moduleBlock.Properties)) != 0) {
                this.dataManager.UpdatePluginTextValues(moduleBlock, moduleBlock.ModulePosition.IsSingleUnit);
                this.dataManager.UpdateInversionAccess(moduleBlock, variantNo);
                this.dataManager.AttachParameters(moduleBlock.ConfigData, "Configuration", "Configuration", variantNo);
                // When the module is not a single unit, Output Voltage Range is forced read-only
                // after the configuration parameters are attached.
                if (!moduleBlock.ModulePosition.IsSingleUnit) {
                    ((ICoreValue)moduleBlock.ConfigData.GetValue("Configuration\\Output Voltage Range")).ForceReadOnlyFlag(true);
                }

                var monitoringNode = dataManager.EnsureSetupStructure(moduleBlock.ConfigData, "System Monitoring", "System Monitoring", variantNo);
                this.dataManager.AttachParameters(monitoringNode, "System Monitoring", variantNo);
                // Runs last, after both the Configuration and System Monitoring structures exist.
                PluginDataManager.UpdateConfigMigrateVersion(moduleBlock, pluginMigrateTable);
            }
        }

        /// <summary>
        /// Converts the configuration parameter data to a byte array.
        /// </summary>
        /// <param name="configData">The configuration tree to convert.</param>
        /// <returns>Memory configuration.</returns>
        public RapidProMemoryBlock[] ConvertConfigParametersToModuleMem(IConsistentNode configData) {
            // Write direction: only writable parameters go into module memory.
            return PluginAssistance.CumulateMemory(configData, true, ParameterAccessibility.WRITABLE);
        }

        /// <summary>
        /// Converts the module memory to the configuration parameters.
        /// </summary>
        /// <param name="rapidProMem">The byte array of the module memory.</param>
        /// <param name="configData">Configuration tree the byte array gets converted to.</param>
        public void ConvertModuleMemToConfigParameters(RapidProMemoryBlock[] rapidProMem, IConsistentNode configData) {
            // A null configuration tree is ignored. rapidProMem is passed on as given.
            if (configData == null) {
                return;
            }

            PluginAssistance.UpdateSetupParameters(rapidProMem, configData);
        }

        /// <summary>
        /// Reads out the memory blocks that describe all mounting values of a module block.
        /// </summary>
        /// <param name="HWModuleProperties">Node of the module block.</param>
        /// <returns>Collection of memory descriptions of all mounting parameters.</returns>
        /// <remarks>
        /// 1. Extracts the variant number from the module block properties.
        /// 2. Generates the memory map of the mounting parameters for this variant.
        /// </remarks>
        public RapidProMemoryBlock[] GetMountingParameterMemory(IConsistentNode HWModuleProperties) {
            uint variantNo = PluginAssistance.ExtractVariantNo(HWModuleProperties);
            // Variant 0 means none could be read, and null is returned as "no mounting
            // parameters".
            if (variantNo != 0) {
                return dataManager.GenerateMemoryMap("Mounting", ParameterAccessibility.READABLE, variantNo);
            }

            return null;
        }

        /// <summary>
        /// Converts the mounting parameter data to a byte array.
        /// </summary>
        /// <param name="mountingData">The mounting tree to convert into a byte array.</param>
        /// <returns>Byte array</returns>
        public RapidProMemoryBlock[] ConvertMountingParametersToModuleMem(IConsistentNode mountingData) {
            // Write direction, as for the configuration parameters.
            return PluginAssistance.CumulateMemory(mountingData, true, ParameterAccessibility.WRITABLE);
        }

        /// <summary>
        /// Initializes the mounting parameters.
        /// </summary>
        /// <param name="memory">Byte array that contains the mounting parameter data of the module.</param>
        /// <param name="HWModuleProperties">Node of the module block.</param>
        /// <remarks>
        /// 1. Ensures the mounting parameter structure below the module block properties.
        /// 2. Attaches the mounting parameters.
        /// 3. Converts the mounting parameter memory into the configuration tree.
        /// </remarks>
        public void InitMountingParameters(RapidProMemoryBlock[] memory, IConsistentNode HWModuleProperties) {
            if (HWModuleProperties == null) {
                return;
            }

            uint variantNo = PluginAssistance.ExtractVariantNo(HWModuleProperties);
            if (variantNo != 0) {
                // The mounting structure is versioned with the mounting entry of
                // pluginMigrateTable.
                var mountingNode = this.dataManager.EnsureVersionSetupStructure(HWModuleProperties, "Mounting Parameters", "Mounting", variantNo, pluginMigrateTable.MountingParameters);
                this.dataManager.AttachParameters(mountingNode, "Mounting", variantNo);
                // Runs after AttachParameters, so the memory fills the parameters of this variant.
                PluginAssistance.UpdateSetupParameters(memory, mountingNode);
            }
        }

        /// <summary>
        /// CurrentLimit settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void PackCurrentLimit(double input, ref byte[] output, IConsistentValue actualValue) {
            // Rounds to one decimal away from zero, then scales so 30.0 A maps to 16384 (0x4000).
            // Example: 5.0 gives 5.0 * 16384 / 30 = 2730.67, stored as 2731; 60.0 gives 32768. The
            // outer Math.Round uses the default to-even rule. The 5.0 to 60.0 ranges keep the
            // result inside ushort.
            ushort value = (ushort) Math.Round(Math.Round(input, 1, MidpointRounding.AwayFromZero) * 16384 / 30);
            // BitConverter uses the platform byte order, so this is low byte first only on a
            // little-endian host. TidyCurrentLimit reads it back the same way.
            output = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// CurrentLimit settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void TidyCurrentLimit(byte[] input, ref double output, IConsistentValue actualValue) {
            ushort value = BitConverter.ToUInt16(input, 0);
            // Inverse of PackCurrentLimit. Example: 2731 gives 30 * 2731 / 16384.0 = 5.0006,
            // rounded to 5.0; 16384 gives 30.0. The ushort is widened to int before multiplying,
            // so 30 * 65535 cannot overflow.
            output = Math.Round(30 * value / 16384.0, 1);
        }

        /// <summary>
        /// Dummy settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void PackDummy(string input, ref byte[] output, IConsistentValue actualValue) {
            // An empty array, so this parameter contributes no bytes to module memory.
            output = new byte[0];
        }

        /// <summary>
        /// Dummy settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void TidyDummy(byte[] input, ref string output, IConsistentValue actualValue) {
            // Always yields an empty string, whatever the memory holds.
            output = "";
        }

        public static void PackChopperVoltage(double input, ref byte output, IConsistentValue actualValue) {
            // Truncates toward zero in steps of 1/8.5 V. Example: 10.0 gives 85; 12.3 gives
            // 104.55, stored as 104. 30.0 gives 255, the largest value a byte holds.
            output = (byte) (input * 8.5);
        }

        public static void TidyChopperVoltage(byte input, ref double output, IConsistentValue actualValue) {
            // Example: 104 / 8.5 = 12.235, shown as 12.2. Because packing truncates, a value read
            // back can be 0.1 below the value written.
            output = Math.Round(input * (1 / 8.5), 1);
        }
        /// <summary>
        /// ActualTemperature settings.
        /// </summary>
        /// <param name="input">Parameter value as double.</param>
        /// <param name="output">Parameter value as byte[].</param>
        public static void PackActualTemperature(double input, ref byte[] output, IConsistentValue actualValue) {
            // Signed fixed point in 1/16 degree steps, truncated toward zero. Example: 25.5 gives
            // 408; -10.25 gives -164; 25.53 gives 408.48, stored as 408.
            short value = (short)(input * 16);
            output = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// ActualTemperature settings.
        /// </summary>
        /// <param name="input">Parameter value as byte[].</param>
        /// <param name="output">Parameter value as double.</param>
        public static void TidyActualTemperature(byte[] input, ref double output, IConsistentValue actualValue) {
            short value = BitConverter.ToInt16(input, 0);
            // 0.0625 is 1/16. Four decimals keep every step exact. Example: 408 gives 25.5; -164
            // gives -10.25.
            output = Math.Round(value * 0.0625, 4);
        }

        /// <summary>
        /// Frequency settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void PackFrequency(int input, ref byte[] output, IConsistentValue actualValue) {
            // Keeps only the first three bytes, which are the low bytes on a little-endian host.
            // The largest value kept is 16777215; higher bits are dropped. Example: 1000000
            // (0x0F4240) gives 40 42 0F.
            byte[] source = BitConverter.GetBytes((uint)input);
            output = new byte[3];
            for (int ii = 0; ii < 3; ii++) {
                output[ii] = source[ii];
            }
        }

        /// <summary>
        /// Frequency settings
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="actualValue"></param>
        public static void TidyFrequency(byte[] input, ref int output, IConsistentValue actualValue) {
            // Input must hold at least three bytes. The high byte is forced to zero, so the result
            // is 0 to 16777215 and is never negative after the cast to int.
            byte[] longArray = new byte[4];
            for (int ii = 0; ii < 3; ii++) {
                longArray[ii] = input[ii];
            }
            longArray[3] = 0;
            output = (int)BitConverter.ToUInt32(longArray, 0);
        }




        /// <summary>
        /// Sets the ReadOnly parameter to FALSE for modes SFB and DBL, sets it to TRUE otherwise
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="args">The action arguments</param>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyTrueForSingleOrDoubleChannelMode(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // Editable in SFB and DBL; any other mode code, including unknown ones, makes the
                // value read-only.
                switch (mode) {
                    case (byte)EnumOperationMode.SFB:
                    case (byte)EnumOperationMode.DBL:
                        // Set the ReadOnly property to FALSE to allow the editing of the value
                        currentElement.ReadOnly = false;
                        break;
                    default:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the ReadOnly parameter to FALSE for mode DBL, sets it to TRUE otherwise
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="args">The action arguments</param>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyTrueForDoubleChannelMode(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // Only DBL makes the value editable.
                switch (mode) {
                    case (byte)EnumOperationMode.DBL:
                        // Set the ReadOnly property to FALSE to allow the editing of the value
                        currentElement.ReadOnly = false;
                        break;
                    default:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the ReadOnly parameter to TRUE for mode SFB, sets it to FALSE otherwise
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="args">The action arguments</param>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyTrueForSingleChannelMode(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // The inverse of the other getters: read-only only in SFB, editable in every other
                // mode.
                switch (mode) {
                    case (byte)EnumOperationMode.SFB:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                    default:
                        // Set the ReadOnly property to FALSE to allow the editing of the value
                        currentElement.ReadOnly = false;
                        break;
                }
            }
        }



        /// <summary>
        /// Sets the ReadOnly parameter to FALSE for mode BLDC_B, sets it to TRUE otherwise
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="args">The action arguments</param>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyFalseForBLDC_BMode(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // Only BLDC_B makes the value editable.
                switch (mode) {
                    case (byte)EnumOperationMode.BLDC_B:
                        // Set the ReadOnly property to FALSE to allow the editing of the value
                        currentElement.ReadOnly = false;
                        break;
                    default:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Actions dependent on the channel mode which is selected in the model
        /// </summary>
        [Action(ActionTarget.Getter)]
        public static void SetRangeForCurrentLimit(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // DBL narrows the limit to 5.0 to 30.0; every other mode, including unknown codes,
                // gets 5.0 to 60.0. These must match SetRangeForCurrentLimitRange and
                // SetAllReadOnlyAndEnabledWorkingValues.
                switch (mode) {
                    case (byte)EnumOperationMode.DBL:
                        currentElement.Range = new MinMaxDoubleRange(5.0, 30.0, true, true, false);
                        break;
                    default:
                        currentElement.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Actions dependent on the channel mode which is selected in the model
        /// </summary>
        [Action(ActionTarget.Getter)]
        public static void SetRangeForCurrentLimitRange(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // The text shown must agree with the numeric range set by SetRangeForCurrentLimit
                // for the same mode.
                switch (mode) {
                    case (byte)EnumOperationMode.DBL:
                        currentElement.Value = SMALL_RANGE;
                        break;
                    default:
                        currentElement.Value = BIG_RANGE;
                        break;
                }
            }
        }

        /// <summary>
        /// Actions dependent on the Enable Configurable Low-Pass Filter flag is checked in the model
        /// </summary>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyForLowPassFilterIfWorkingCreatedChannel1(object sender, ActionEventArgs args) {
            // Channel 1's filter follows only its enable flag; the operation mode is not
            // consulted.
            SetLowPassStatus(sender, FormatChannelPath("Channel 1"));
        }

        /// <summary>
        /// Actions dependent on the Enable Configurable Low-Pass Filter flag is checked in the model
        /// Action is dependent on the enable status of the checked
        /// And on the channel mode
        /// </summary>
        [Action(ActionTarget.Getter)]
        public static void SetReadOnlyForLowPassFilterIfWorkingCreatedChannel2(object sender, ActionEventArgs args) {
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                switch (mode) {
                    // In SFB, Channel 2's filter is locked whatever its enable flag says. In other
                    // modes it follows the flag, as for Channel 1.
                    case (byte)EnumOperationMode.SFB:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                    default:
                        // Set the ReadOnly property according to the enable status
                        SetLowPassStatus(sender, FormatChannelPath("Channel 2"));
                        break;
                }
            }
        }

        /// <summary>
        /// Actions dependent on the current mode of the module and not dependend on the checked status of the parent node
        /// </summary>
        [Action(ActionTarget.Getter)]
        public static void SetInitialStateEnableLowPass(object sender, ActionEventArgs args) {
            // Run some checks on the sender argument to ensure the execution of the action
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                // Get the selected operation mode
                byte mode = GetOperationMode(currentElement);
                // Only the enable flag itself is set here. The frequency and order follow it
                // through SetReadOnlyForLowPassFilterIfValueChanged.
                switch (mode) {
                    case (byte)EnumOperationMode.SFB:
                        // Set the ReadOnly property to TRUE to prevent the editing of the value
                        currentElement.ReadOnly = true;
                        break;
                    default:
                        // Set the ReadOnly property to FALSE to allow the editing of the value
                        currentElement.ReadOnly = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Helper method to set the low pass filter properties
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="enablePath">The path to the low-pass filter enable flag</param>
        private static void SetLowPassStatus(object sender, String enablePath) {
            IWorkingValue currentElement = sender as IWorkingValue;
            if (currentElement != null) {
                byte enableConfigurableValue = GetEnableStatus(currentElement, enablePath);
                SetLowPassStatus(currentElement, enableConfigurableValue);
            }
        }

        /// <summary>
        /// Formats the path to the low-pass filter enable flag of the given channel
        /// </summary>
        private static String FormatChannelPath(String channelName) {
            // Example: "Channel 2" gives "Channel 2\Configuration\Enable Configurable Low-Pass
            // Filter".
            return String.Format("{0}\\Configuration\\Enable Configurable Low-Pass Filter", channelName);
        }

        /// <summary>
        /// Helper method to query the current check status of the current working value 
        /// </summary>
        /// <param name="workingValue">The working value to get the check status from</param>
        /// <param name="enablePath">The path to the low-pass filter enable flag</param>
        private static byte GetEnableStatus(IWorkingValue workingValue, String enablePath) {
            IConsistentValue data;
            // The path is resolved from the consistent root, so it needs the full "Channel
            // n\Configuration\..." form from FormatChannelPath.
            workingValue.ConsistentElement.Root.TryGetValue(enablePath, out data);
            // Stays 0x00 when the flag has no value; SetLowPassStatus then changes only a byte
            // that matches an EnumOnOff case.
            byte enableConfigurableValue = 0x00;
            if (data.Value != null)
                CommonModifier.PackCheckmark((bool)data.Value, ref enableConfigurableValue, data);

            return enableConfigurableValue;
        }

        /// <summary>
        /// Private helper method to set the working values
        /// </summary>
        /// <param name="workingValue">The source working value</param>
        /// <param name="enableConfigurableValue">The current check status of the sender working value (which triggered control event)</param>
        private static void SetLowPassStatus(IWorkingValue workingValue, byte enableConfigurableValue) {
            // Any other byte leaves ReadOnly unchanged.
            switch (enableConfigurableValue) {
                case (byte)EnumOnOff.false_:
                    workingValue.ReadOnly = true;
                    break;
                case (byte)EnumOnOff.true_:
                    workingValue.ReadOnly = false;
                    break;
            }
        }

        /// <summary>
        /// Gets the operation mode which is selected in the properties viewer
        /// </summary>
        /// <param name="workingValue">The working value to get the mode from</param>
        /// <returns>The operationmode</returns>
        private static byte GetOperationMode(IWorkingElement workingValue) {
            // Reads the mode from "Configuration\Operation Mode" at the root of the consistent
            // tree. PackStringItem maps the selected text to its byte code. All mode-dependent
            // getter actions share this lookup.
            byte channelMode = 0x00;
            IConsistentValue data;
            workingValue.ConsistentElement.Root.TryGetValue("Configuration\\Operation Mode", out data);
            CommonModifier.PackStringItem(data.Value.ToString(), ref channelMode, data);
            return channelMode;
        }




        /// <summary>
        /// Sets the range of some properties depending on the operation mode
        /// </summary>
        /// <param name="sender">The working value whoch triggered this method</param>
        /// <param name="args">Additional event arguments</param>
        [Action(ActionTarget.Any)]
        public static void SetAllReadOnlyAndEnabledWorkingValues(object sender, ActionEventArgs args) {
            var workingValue = sender as IWorkingValue;

            if (workingValue != null) {
                byte operationMode = 0x00;
                // The sender is the Operation Mode value itself, so its own selected item is
                // turned into the mode byte. It does not go through GetOperationMode.
                CommonModifier.PackStringItem(workingValue.Value.ToString(), ref operationMode, (IConsistentValue)workingValue.ConsistentElement);

                IWorkingNode root;

                // Any exception from Root sends the method down the consistent-tree branch below.
                try {
                    root = workingValue.Root as IWorkingNode;
                }
                catch (Exception) {
                    // In transfer mode the root is unknown
                    root = null;
                }

                // Working-tree branch. It updates read-only flags, the CurrentLimitRange texts and
                // the Current Limit ranges for both channels. Only Channel 2 has its chopper and
                // low-pass values handled here. Modes not listed leave every value unchanged.
                if (root != null) {
                    IWorkingValue ochActual = root.GetValue("Channel 1\\Configuration\\Output Driver Mode");
                    IWorkingValue clActual = root.GetValue("Channel 1\\Configuration\\Current Limit");
                    IWorkingValue clAnalogRange = root.GetValue("Channel 1\\Configuration\\CurrentLimitRange");
                    IWorkingValue ochActualCh2 = root.GetValue("Channel 2\\Configuration\\Output Driver Mode");
                    IWorkingValue clActualCh2 = root.GetValue("Channel 2\\Configuration\\Current Limit");
                    IWorkingValue clAnalogRangeCh2 = root.GetValue("Channel 2\\Configuration\\CurrentLimitRange");
                    IWorkingValue chopperActual = root.GetValue("Channel 2\\Configuration\\Chopper Activation Threshold Voltage");
                    IWorkingValue chopperDeactvActual = root.GetValue("Channel 2\\Configuration\\Chopper Deactivation Threshold Voltage");
                    IWorkingValue enableConfLowpass = root.GetValue("Channel 2\\Configuration\\Enable Configurable Low-Pass Filter");
                    IWorkingValue lowpassFreq = root.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency");
                    IWorkingValue lowpassOrder = root.GetValue("Channel 2\\Configuration\\Low-Pass Filter Order");

                    // The read-only flags, ranges and texts set in each case must stay in step
                    // with the single-value getter actions above. Otherwise the two paths disagree
                    // on what is editable.
                    switch (operationMode) {
                        // SFB
                        case (byte)EnumOperationMode.SFB:
                            ochActual.ReadOnly = false;
                            ochActualCh2.ReadOnly = true;
                            clActualCh2.ReadOnly = true;
                            chopperActual.ReadOnly = true;
                            chopperDeactvActual.ReadOnly = true;
                            enableConfLowpass.ReadOnly = true;
                            lowpassFreq.ReadOnly = true;
                            lowpassOrder.ReadOnly = true;

                            clAnalogRange.Value = BIG_RANGE;
                            clAnalogRangeCh2.Value = BIG_RANGE;

                            clActual.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            clActualCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            break;
                        // DBL
                        case (byte)EnumOperationMode.DBL:
                            ochActual.ReadOnly = false;
                            ochActualCh2.ReadOnly = false;
                            clActualCh2.ReadOnly = false;
                            chopperActual.ReadOnly = true;
                            chopperDeactvActual.ReadOnly = true;
                            enableConfLowpass.ReadOnly = false;

                            // The Channel 2 filter frequency and order follow its enable flag,
                            // except in SFB, where they are always read-only. Value must be a bool
                            // here.
                            if ((bool)enableConfLowpass.Value) {
                                lowpassFreq.ReadOnly = false;
                                lowpassOrder.ReadOnly = false;
                            }
                            else {
                                lowpassFreq.ReadOnly = true;
                                lowpassOrder.ReadOnly = true;
                            }

                            // The SMALL_RANGE text must match the 5.0 to 30.0 range set just
                            // below.
                            clAnalogRange.Value = SMALL_RANGE;
                            clAnalogRangeCh2.Value = SMALL_RANGE;

                            clActual.Range = new MinMaxDoubleRange(5.0, 30.0, true, true, false);
                            clActualCh2.Range = new MinMaxDoubleRange(5.0, 30.0, true, true, false);

                            // Check runs only after the range narrows from 60.0 to 30.0, so a
                            // Current Limit already above 30.0 is re-validated against the new
                            // range.
                            clActual.Check();
                            clActualCh2.Check();
                            break;
                        // SCH
                        case (byte)EnumOperationMode.SCH:
                            ochActual.ReadOnly = true;
                            ochActualCh2.ReadOnly = true;
                            clActualCh2.ReadOnly = false;
                            chopperActual.ReadOnly = true;
                            chopperDeactvActual.ReadOnly = true;
                            enableConfLowpass.ReadOnly = false;

                            if ((bool)enableConfLowpass.Value) {
                                lowpassFreq.ReadOnly = false;
                                lowpassOrder.ReadOnly = false;
                            }
                            else {
                                lowpassFreq.ReadOnly = true;
                                lowpassOrder.ReadOnly = true;
                            }

                            clAnalogRange.Value = BIG_RANGE;
                            clAnalogRangeCh2.Value = BIG_RANGE;

                            clActual.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            clActualCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            break;
                        // BLDC
                        case (byte)EnumOperationMode.BLDC_B:
                            ochActual.ReadOnly = true;
                            ochActualCh2.ReadOnly = true;
                            clActualCh2.ReadOnly = false;
                            chopperActual.ReadOnly = false;
                            chopperDeactvActual.ReadOnly = false;
                            enableConfLowpass.ReadOnly = false;

                            if ((bool)enableConfLowpass.Value) {
                                lowpassFreq.ReadOnly = false;
                                lowpassOrder.ReadOnly = false;
                            }
                            else {
                                lowpassFreq.ReadOnly = true;
                                lowpassOrder.ReadOnly = true;
                            }

                            clAnalogRange.Value = BIG_RANGE;
                            clAnalogRangeCh2.Value = BIG_RANGE;

                            clActual.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            clActualCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                            break;
                    }
                    // Return so the consistent tree is not changed as well when the working tree
                    // was updated.
                    return;
                }

                // Consistent-tree branch, used when no working root is available. It sets the same
                // flags and ranges as above but has no CurrentLimitRange text to update.
                IConsistentNode consistentRoot = workingValue.ConsistentElement.Root;
                IConsistentValue ochSetup = consistentRoot.GetValue("Channel 1\\Configuration\\Output Driver Mode");
                IConsistentValue clSetup = consistentRoot.GetValue("Channel 1\\Configuration\\Current Limit");
                IConsistentValue ochSetupCh2 = consistentRoot.GetValue("Channel 2\\Configuration\\Output Driver Mode");
                IConsistentValue clSetupCh2 = consistentRoot.GetValue("Channel 2\\Configuration\\Current Limit");
                IConsistentValue chopperSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Chopper Activation Threshold Voltage");
                IConsistentValue chopperDeactvSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Chopper Deactivation Threshold Voltage");
                IConsistentValue enableConfLowpassSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Enable Configurable Low-Pass Filter");
                IConsistentValue lowpassFreqSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency");
                IConsistentValue lowpassOrderSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Low-Pass Filter Order");

                // Must mirror the working-tree switch above, case for case.
                switch (operationMode) {
                    case (byte)EnumOperationMode.SFB:
                        ochSetup.ReadOnly = false;
                        ochSetupCh2.ReadOnly = true;
                        clSetupCh2.ReadOnly = true;
                        chopperSetup.ReadOnly = true;
                        chopperDeactvSetup.ReadOnly = true;
                        enableConfLowpassSetup.ReadOnly = true;
                        lowpassFreqSetup.ReadOnly = true;
                        lowpassOrderSetup.ReadOnly = true;

                        clSetup.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        clSetupCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        break;
                    // DBL
                    case (byte)EnumOperationMode.DBL:
                        ochSetup.ReadOnly = false;
                        ochSetupCh2.ReadOnly = false;
                        clSetupCh2.ReadOnly = false;
                        chopperSetup.ReadOnly = true;
                        chopperDeactvSetup.ReadOnly = true;
                        enableConfLowpassSetup.ReadOnly = false;

                        if ((bool)enableConfLowpassSetup.Value) {
                            lowpassFreqSetup.ReadOnly = false;
                            lowpassOrderSetup.ReadOnly = false;
                        }
                        else {
                            lowpassFreqSetup.ReadOnly = true;
                            lowpassOrderSetup.ReadOnly = true;
                        }

                        clSetup.Range = new MinMaxDoubleRange(5.0, 30.0, true, true, false);
                        clSetupCh2.Range = new MinMaxDoubleRange(5.0, 30.0, true, true, false);
                        break;
                    // SCH
                    case (byte)EnumOperationMode.SCH:
                        ochSetup.ReadOnly = true;
                        ochSetupCh2.ReadOnly = true;
                        clSetupCh2.ReadOnly = false;
                        chopperSetup.ReadOnly = true;
                        chopperDeactvSetup.ReadOnly = true;
                        enableConfLowpassSetup.ReadOnly = false;

                        if ((bool)enableConfLowpassSetup.Value) {
                            lowpassFreqSetup.ReadOnly = false;
                            lowpassOrderSetup.ReadOnly = false;
                        }
                        else {
                            lowpassFreqSetup.ReadOnly = true;
                            lowpassOrderSetup.ReadOnly = true;
                        }

                        clSetup.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        clSetupCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        break;
                    // BLDC
                    case (byte)EnumOperationMode.BLDC_B:
                        ochSetup.ReadOnly = true;
                        ochSetupCh2.ReadOnly = true;
                        clSetupCh2.ReadOnly = false;
                        chopperSetup.ReadOnly = false;
                        chopperDeactvSetup.ReadOnly = false;
                        enableConfLowpassSetup.ReadOnly = false;

                        if ((bool)enableConfLowpassSetup.Value) {
                            lowpassFreqSetup.ReadOnly = false;
                            lowpassOrderSetup.ReadOnly = false;
                        }
                        else {
                            lowpassFreqSetup.ReadOnly = true;
                            lowpassOrderSetup.ReadOnly = true;
                        }

                        clSetup.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        clSetupCh2.Range = new MinMaxDoubleRange(5.0, 60.0, true, true, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the lowpass status read during initialization and during checking
        /// </summary>
        /// <param name="sender">The current working value</param>
        /// <param name="args">The event args</param>
        [Action(ActionTarget.Any)]
        public static void SetReadOnlyForLowPassFilterIfValueChanged(object sender, ActionEventArgs args) {

            IWorkingValue workingValue = sender as IWorkingValue;
            if (workingValue != null) {
                byte enable = 0x00;
                // PackCheckmark turns the bool into an EnumOnOff byte. Value must be a bool.
                CommonModifier.PackCheckmark((bool)workingValue.Value, ref enable, (IConsistentValue)workingValue.ConsistentElement);

                IWorkingNode root;

                try {
                    root = workingValue.Root as IWorkingNode;
                }
                catch (Exception) {
                    // In transfer mode the root is unknown
                    root = null;
                }

                if (root != null) {
                    IWorkingValue lowpassFreq;
                    IWorkingValue lowpassOrder;
                    // The sender is an Enable Configurable Low-Pass Filter value at "Channel
                    // n\Configuration\...". Its grandparent's name picks the channel, and any name
                    // other than "Channel 1" is treated as Channel 2.
                    if (workingValue.Parent.Parent.Name.Equals("Channel 1")) {
                        lowpassFreq = root.GetValue("Channel 1\\Configuration\\Low-Pass Filter Frequency");
                        lowpassOrder = root.GetValue("Channel 1\\Configuration\\Low-Pass Filter Order");
                    }
                    else {
                        lowpassFreq = root.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency");
                        lowpassOrder = root.GetValue("Channel 2\\Configuration\\Low-Pass Filter Order");
                    }

                    // A byte matching neither EnumOnOff case leaves both read-only flags as they
                    // were.
                    switch (enable) {
                        case (byte)EnumOnOff.false_:
                            lowpassFreq.ReadOnly = true;
                            lowpassOrder.ReadOnly = true;
                            break;
                        case (byte)EnumOnOff.true_:
                            lowpassFreq.ReadOnly = false;
                            lowpassOrder.ReadOnly = false;
                            break;
                    }
                    // Return so the consistent tree is not changed when the working tree was.
                    return;
                }
                else {
                    IConsistentNode consistentRoot = workingValue.ConsistentElement.Root;

                    IConsistentValue lowpassFreqSetup;
                    IConsistentValue lowpassOrderSetup;
                    // Same channel choice as the working branch, taken from the consistent
                    // element's grandparent.
                    if(workingValue.ConsistentElement.Parent.Parent.Name.Equals("Channel 1")) {
                        lowpassFreqSetup = consistentRoot.GetValue("Channel 1\\Configuration\\Low-Pass Filter Frequency");
                        lowpassOrderSetup = consistentRoot.GetValue("Channel 1\\Configuration\\Low-Pass Filter Order");
                    } else {
                        lowpassFreqSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Low-Pass Filter Frequency");
                        lowpassOrderSetup = consistentRoot.GetValue("Channel 2\\Configuration\\Low-Pass Filter Order");
                    }

                    switch (enable) {
                        case (byte)EnumOnOff.false_:
                            lowpassFreqSetup.ReadOnly = true;
                            lowpassOrderSetup.ReadOnly = true;
                            break;
                        case (byte)EnumOnOff.true_:
                            lowpassFreqSetup.ReadOnly = false;
                            lowpassOrderSetup.ReadOnly = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every instance and both init methods share one table. Every entry is at
        /// version 1.
        /// </summary>
        private static PluginMigrateTable pluginMigrateTable = new PluginMigrateTable(new NodeMigrateInfo(1, "DefaultModuleMigrate"),
                                                                                          new NodeMigrateInfo(1, "DefaultChannelMigrate"),
                                                                                          new NodeMigrateInfo(1, "DefaultPortMigrate"),
                                                                                          new NodeMigrateInfo(1, "DefaultPortMigrate"),
                                                                                          new NodeMigrateInfo(1, "DefaultMountingMigrate"));
    }
}
