namespace torneTec.HostCoreServer.HWSystem.Plugin {

    /// <summary>
    /// The operation modes of the DS1768, coded as the index of the Operation Mode item.
    /// </summary>
    public enum EnumOperationMode : byte {
        SFB,
        DBL,
        SCH,
        BLDC_B
    }
}
