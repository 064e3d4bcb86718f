/*
 * Addresses of the hub's memory regions as used by device links; each region has paired Start and
 * End values, e.g. FATEnd equals FlashStart.
 */
namespace nHubLib
{
    public enum MemoryMap : int
    {
        FATStart = 0,
        FATEnd = 0x1000000,
        FlashStart = 0x1000000,
        FlashEnd = 0x2000000,

        /// <summary>
        /// These four pages sit 0x200 apart, one 512-byte UdpDeviceLink sector each.
        /// </summary>
        SystemControlAndStatus = 0x2000000,
        ProductionInfo = 0x2000200,
        CryptoKeys = 0x2000400,
        DiagnosticPage = 0x2000600,

        SystemConfigurationStart = 0x2100000,
        SystemConfigurationEnd = 0x2101000,

        EchoPageStart = 0x2110000,
        FRAMStart = 0x2120000,
        FRAMEnd = 0x2122000,
        NFCEepromStart = 0x2130000,
        NFCEepromEnd = 0x2132000,
        IMUStart = 0x2140000,
        IMUEnd = 0x2142000,

        PortStatusStart = 0x3000000,
        PortStatusEnd = 0x3100000,
        PortTraceStart = 0x3200000,
        PortTraceEnd = 0x3300000,
        SerialFlashStart = 0x4000000,
        SerialFlashEnd = 0x5000000,
    }
}
