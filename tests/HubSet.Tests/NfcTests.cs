/*
 * Tests the NFC paths that run with no card reader present: ConnectionManager falling back to USB
 * discovery, which memory regions NfcDeviceLink passes on to the reader, and decoding of the
 * product-information block found on the tag. NfcDeviceLink gets a reader that was never
 * connected, so any region that reaches the reader shows up as an exception.
 */
using System.Buffers.Binary;
using nHubLib;
using nHubLib.DeviceComms;
using nHubLib.NFC;
using nHubLib.USBComms;
using Xunit;

namespace HubSet.Tests;

public class NfcTests
{
    [Fact]
    public void WithoutPcscServiceConnectionManagerStartsWithNfcOffAndFindsOverUsb()
    {
        using var manager = new ConnectionManager();

        // With no PC/SC service, the manager has no NFC reader, so BuildDeviceFinder falls back to
        // USB.
        Assert.Null(manager.NfcReader);
        Assert.False(manager.UsingNfcReader);
        Assert.IsType<UsbDeviceFinder>(manager.BuildDeviceFinder());
    }

    [Fact]
    public void NfcDeviceLinkMapsOnlyConfigurationAndCryptoKeyOntoTheTag()
    {
        var reader = new SmartCardReader("OMNIKEY 5022 CL");
        using var link = new NfcDeviceLink(reader);

        // No PC/SC context was built, so any use of the reader would throw.
        Assert.Equal(new byte[512], link.Read((int)MemoryMap.FlashEnd, 512));
        Assert.Equal(new byte[512], link.Read((int)MemoryMap.PortStatusStart, 512));
        Assert.Equal(new byte[16], link.Read((int)MemoryMap.NFCEepromStart, 16));
        // Writes to regions outside the tag's blocks are dropped without touching the reader,
        // which stays unconnected.
        link.Write((int)MemoryMap.SystemControlAndStatus, new byte[16]);
        link.Write((int)MemoryMap.NFCEepromStart, new byte[16]);
        Assert.False(reader.IsConnected);

        // The configuration and crypto key blocks do go to the reader.
        Assert.True(Record.Exception(() => link.Read((int)MemoryMap.SystemConfigurationStart, 0x1000)) is SmartCardException or DllNotFoundException);
        Assert.True(Record.Exception(() => link.Write((int)MemoryMap.CryptoKeys, new byte[40])) is SmartCardException or DllNotFoundException);
    }

    [Fact]
    public void ProductInfoFromTheTagDescribesAnNHubMiniRunningItsApplication()
    {
        // Block layout as filled here: the nHPI marker at offset 0, a 6-byte MAC at 4, the IMEI as
        // a little-endian 64-bit number at 12, and the application tag text from 20.
        var data = new byte[NfcProductInfo.Size];
        "nHPI"u8.CopyTo(data);
        new byte[] { 0x00, 0x11, 0xAA, 0xBB, 0xCC, 0xDD }.CopyTo(data, 4);
        BinaryPrimitives.WriteUInt64LittleEndian(data.AsSpan(12), 12345678901234);
        "MUX_BUFFER"u8.CopyTo(data.AsSpan(20));

        var productInfo = new NfcProductInfo(data);
        var device = new DeviceInformation(productInfo);

        Assert.True(productInfo.IsValid);
        // The MAC bytes come out as upper-case hex with no separators.
        Assert.Equal("0011AABBCCDD", productInfo.MacAddress);
        // The IMEI is printed as 15 digits, so this 14-digit number gains a leading zero.
        Assert.Equal("012345678901234", productInfo.IMEI);
        Assert.True(device.IsNfc);
        Assert.True(device.IsApplication);
        Assert.False(device.IsBootloader);
        Assert.Equal(ProductType.nHubMini, device.ProductType);
        Assert.Equal("MUX_BUFFER", device.ApplicationTag);

        // A tag the hub has not written: not valid, and no IMEI without a modem.
        var blank = new NfcProductInfo(new byte[NfcProductInfo.Size]);
        Assert.False(blank.IsValid);
        Assert.Equal("", blank.IMEI);
    }
}
