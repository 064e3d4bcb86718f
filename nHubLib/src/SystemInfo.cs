using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using nHubLib.DeviceComms;
using nHubLib.Utilities;

namespace nHubLib;

/// <summary>
/// The hub's identity and state, read from the 512-byte status block at
/// MemoryMap.SystemControlAndStatus. The block starts with a SystemStatus in its marshalled
/// (little-endian, naturally aligned) layout; the rest of the block is unused:
/// <code>
/// offset  field            meaning here
///  0      firmwareVersion  FirmwareVersion: the build number of the running firmware
///  4      hardwareVersion  low 16 bits: PcbRevision in tenths (23 is 2.3); high 16 bits: ProductType
///  8      digitalInputs    DigitalInputState: bit n is input n+1 (8 inputs)
/// 12      uniqueId0..3     MacAddress: the first six bytes, in wire order
/// 32      appId0, appId1   ApplicationTag: 16 ASCII bytes, zero padded
/// 48      isoName          IsoName: the NMEA 2000 NAME the hub claims with
/// 56..83  accel, gyro, imuTemperature (IMU readings)
/// 84      mcuBootStatus
/// 88      imei             IMEI (0 when the hub has no modem)
/// </code>
/// </summary>
public class SystemInfo
{
    public const int DigitalInputCount = 8;

    public SystemInfo(byte[] data)
    {
        var status = HwHelp.ByteArrayToStruct<SystemStatus>(data);
        var raw = HwHelp.StructToByteArray(status);
        var idOffset = (int)Marshal.OffsetOf<SystemStatus>(nameof(SystemStatus.uniqueId0));
        var tagOffset = (int)Marshal.OffsetOf<SystemStatus>(nameof(SystemStatus.appId0));

        FirmwareVersion = status.firmwareVersion;
        PcbRevision = status.hardwareVersion & 0xFFFF;
        ProductType = (ProductType)((status.hardwareVersion >> 16) & 0xFFFF);
        DigitalInputState = Enumerable.Range(0, DigitalInputCount).Select(i => (status.digitalInputs & (1 << i)) != 0).ToArray();
        MacAddress = new PhysicalAddress(raw.AsSpan(idOffset, 6).ToArray());
        ApplicationTag = Encoding.ASCII.GetString(raw, tagOffset, 16).TrimEnd('\0');
        IsoName = status.isoName;
        IMEI = status.imei;
    }

    /// <summary>
    /// What is known before the status block has been read: identity from the device finder.
    /// </summary>
    public SystemInfo(DeviceInformation deviceInformation)
    {
        ApplicationTag = deviceInformation.ApplicationTag;
        ProductType = deviceInformation.ProductType;
        FirmwareVersion = deviceInformation.BuildNumber;
        MacAddress = PhysicalAddress.None;
        DigitalInputState = new bool[DigitalInputCount];
    }

    public string ApplicationTag { get; }
    public ProductType ProductType { get; }
    public int FirmwareVersion { get; }
    public int PcbRevision { get; }
    public PhysicalAddress MacAddress { get; }
    public ulong IMEI { get; }
    public ulong IsoName { get; }
    public bool[] DigitalInputState { get; }
}
