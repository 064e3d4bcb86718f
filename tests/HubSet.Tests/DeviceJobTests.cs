/*
 * Runs the device jobs end to end against NHubStandIn hubs bound to loopback addresses, each
 * reached as ConnectedHub reaches it. The facts cover configuration write and read-back, firmware
 * upgrade and verification, port status, and trace reading and overflow. They also cover
 * production data and keys, echo, self-test, snapshot recording, display upgrade and NMEA 2000
 * equipment scanning. Reporter turns a delegate into IProgress<T>, and several tests use it to act
 * on the hub at a chosen step of a running job. Each test class uses its own address.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using nHubLib;
using nHubLib.DeviceComms;
using nHubLib.EthernetComms;
using nHubLib.Firmware;
using nHubLib.NMEA2000;
using nHubLib.NMEA2000.Generation;
using nHubLib.Reporting;
using nHubLib.Utilities;
using nHubStandIn;
using Xunit;

namespace HubSet.Tests;

/// <summary>
/// Calls the delegate at once on the reporting thread; unlike Progress&lt;T&gt; it posts nothing,
/// so an action taken inside a report is finished before the job continues.
/// </summary>
internal sealed class Reporter<T>(Action<T> report) : IProgress<T>
{
    public void Report(T value) => report(value);
}

/// <summary>
/// A stand-in hub on its own loopback address, connected as UIContext.ConnectToNetworkDevice
/// connects: found by address, then ConnectionManager configured for it.
/// </summary>
internal sealed class ConnectedHub : IDisposable
{
    public ConnectedHub(string address, string tag = "MUX_BUFFER", ProductType productType = ProductType.nHubC, int build = 120)
    {
        StandIn = new NHubStandIn(IPAddress.Parse(address), tag, productType, build);
        StandIn.Start();
        Information = NetworkDeviceFinder.FindDeviceInformation(StandIn.Address);
        Connection = new ConnectionManager();
        Connection.ConfigureForDevice(Information);
        Device = new nHubDevice(Connection);
    }

    public NHubStandIn StandIn { get; }
    public DeviceInformation Information { get; }
    public ConnectionManager Connection { get; }
    public nHubDevice Device { get; }

    /// <summary>
    /// Reads raw hub memory through the link, not through nHubDevice, so tests see what a job
    /// actually stored.
    /// </summary>
    public byte[] Peek(int address, int length) => Connection.GetLink().Read(address, length);

    public void Dispose()
    {
        Connection.Dispose();
        StandIn.Dispose();
    }
}

public class DeviceJobTests
{
    private const string Address = "127.0.0.3";

    [Fact]
    public void FindsHubByAddress()
    {
        using var hub = new ConnectedHub(Address, "WASP", ProductType.nHubMini, 131);

        Assert.True(hub.Information.IsConnected);
        Assert.Equal(IPAddress.Parse(Address), hub.Information.IpAddress);
        Assert.Equal(("WASP", ProductType.nHubMini, 131), (hub.Information.ApplicationTag, hub.Information.ProductType, hub.Information.BuildNumber));
        var system = hub.Device.GetSystemInfo();
        Assert.Equal("02007F000003", system.MacAddress.ToString());
        Assert.Equal(new[] { true, false, false }, system.DigitalInputState[..3]);
    }

    [Fact]
    public void ConfigurationWrittenReadsBack()
    {
        using var hub = new ConnectedHub(Address);
        var config = new SystemConfiguration { ApplicationTag = "MUX_BUFFER", ProjectTitle = "Bridge" };
        config.Input2.BaudRate = 38400;
        config.Input2.OutputMask = PortUtilities.CreateOutputMask(PortIndex.Out4);

        hub.Device.WriteConfiguration(config);
        var back = hub.Device.ReadConfiguration();

        Assert.Equal(("MUX_BUFFER", "Bridge"), (back.ApplicationTag, back.ProjectTitle));
        Assert.Equal((38400, config.Input2.OutputMask), (back.Input2.BaudRate, back.Input2.OutputMask));
        // A write that the link fails is reported, not passed over as done.
        hub.Connection.Disconnect();
        Assert.Throws<IOException>(() => hub.Device.Reboot());
    }

    [Fact]
    public void ConfigurationForAnotherApplicationIsRefusedAndNotWritten()
    {
        using var hub = new ConnectedHub(Address);

        // The tag WASP does not match the hub's MUX_BUFFER, so the write is refused and the read
        // shows the default, untitled config.
        Assert.Throws<InvalidOperationException>(() => hub.Device.WriteConfiguration(new SystemConfiguration { ApplicationTag = "WASP", ProjectTitle = "Other" }));
        Assert.Null(hub.Device.ReadConfiguration().ProjectTitle);
    }

    [Fact]
    public void ConfigurationThatDoesNotReadBackFailsVerification()
    {
        // A hub that acknowledges every write but keeps nothing (its status block is all zeros, so
        // its application tag is empty).
        using var hub = new ScriptedHub(Address, ScriptedHub.Acknowledge);
        var connection = new ConnectionManager();
        connection.ConfigureForDevice(NetworkDeviceFinder.FindDeviceInformation(IPAddress.Parse(Address)));

        // An empty tag matches the hub's empty tag, so the write gets past the tag check and fails
        // only when the read-back differs.
        var error = Assert.Throws<InvalidOperationException>(() => new nHubDevice(connection).WriteConfiguration(new SystemConfiguration { ApplicationTag = "" }));
        Assert.Equal("Configuration verification failed", error.Message);
        connection.Dispose();
    }

    /// <summary>A stored configuration block under another tag, or with a length past the block.</summary>
    [Theory]
    [InlineData(null, 0)]
    [InlineData("XY", -1)]
    [InlineData("nH", 0x1001)]
    public void ReadConfigurationGivesDefaultForEmptyOrForeignBlock(string? tag, int length)
    {
        using var hub = new ConnectedHub(Address);
        // A null tag leaves the block as the hub holds it. Otherwise a block is written with a
        // two-byte tag, a ushort length at offset 2 and the data at offset 4.
        if (tag != null)
        {
            var data = new SystemConfiguration { ApplicationTag = "MUX_BUFFER", ProjectTitle = "Foreign" }.Serialize();
            var block = new byte[0x1000];
            Encoding.ASCII.GetBytes(tag).CopyTo(block, 0);
            // -1 stands for the true data length; 0x1001 claims more bytes than the 0x1000 block
            // can hold after its 4-byte header.
            BitConverter.GetBytes((ushort)(length < 0 ? data.Length : length)).CopyTo(block, 2);
            data.CopyTo(block, 4);
            hub.Connection.GetLink().Write((int)MemoryMap.SystemConfigurationStart, block);
        }

        var config = hub.Device.ReadConfiguration();

        // Every case gives the default config, so neither title nor tag is set.
        Assert.Null(config.ProjectTitle);
        Assert.Null(config.ApplicationTag);
    }

    private static FirmwareEntry MakeFirmware(byte[] image) => new() { Tag = "MUX_BUFFER", Name = "Test", ImageC = image };

    private static byte[] MakeImage(int length)
    {
        var image = new byte[length];
        // A fixed seed gives the same image on every run, and byte 0 is set to 0x5A so the verify
        // test knows the byte it overwrites.
        new Random(7).NextBytes(image);
        image[0] = 0x5A;
        return image;
    }

    [Theory]
    [InlineData(false, 0x4000)]
    [InlineData(true, 0x100000)]
    public async Task FirmwareUpgradeLandsInFlashAndReportsProgress(bool secondaryImage, int offset)
    {
        using var hub = new ConnectedHub(Address);
        var image = MakeImage(20000);
        var reports = new List<ProgressReport>();
        var progress = new Reporter<ProgressReport>(reports.Add);

        if (secondaryImage)
        {
            // The secondary image lands 0x100000 into flash and the application lands at 0x4000,
            // as the InlineData offsets give.
            await hub.Device.InstallSecondaryUpgradeImage(MakeFirmware(image), true, progress, CancellationToken.None);
        }
        else
        {
            await hub.Device.UpgradeApplicationAsync(MakeFirmware(image), progress, CancellationToken.None);
        }

        Assert.Equal(image, hub.Peek((int)MemoryMap.FlashStart + offset, image.Length));
        // Reporter records each report in the order given, so the exact percentage sequence can be
        // checked.
        Assert.Equal(new[] { 0, 0, 32, 65, 90, 100 }, reports.Select(r => r.Percentage));
        Assert.Equal("Firmware update completed", reports[^1].Text);
    }

    [Fact]
    public async Task FirmwareVerifyMismatchThrows()
    {
        using var hub = new ConnectedHub(Address);
        // The first flash sector is overwritten once the image is written, before it is read back.
        var progress = new Reporter<ProgressReport>(report =>
        {
            // Reporter runs this synchronously, so the flash byte at 0x4000 is zeroed after
            // writing and before the read-back. The error then names that address, the 0 read and
            // the 0x5A set by MakeImage.
            if (report.Text == "Verifying firmware")
            {
                hub.Connection.GetLink().Write((int)MemoryMap.FlashStart + 0x4000, [0]);
            }
        });

        var error = await Assert.ThrowsAsync<ValidationException>(() => hub.Device.UpgradeApplicationAsync(MakeFirmware(MakeImage(20000)), progress, CancellationToken.None));
        Assert.Equal("Application verify error at 0x4000 - read 0x0, expected 0x5a", error.Message);
    }

    [Theory]
    [InlineData(120, true)]
    [InlineData(119, false)]
    public void PortStatusCountsTrafficUntilCleared(int build, bool portReportsPresence)
    {
        using var hub = new ConnectedHub(Address, build: build);
        // The line is 27 characters including CR LF, so 27 bytes are counted.
        const string line = "$GPTXT,01,01,01,STATUS*68\r\n";

        hub.Device.TransmitData(PortIndex.Out2, line);
        var all = hub.Device.GetAllPortStatus();

        Assert.Equal((line.Length, line.Length, 0), (all[PortIndex.Out2].bytesTransferred, all[PortIndex.In2].bytesTransferred, all[PortIndex.In1].bytesTransferred));
        Assert.Equal(1, all[PortIndex.In2].linesTransferred);
        Assert.True(all[PortIndex.In2].physicallyPresent && all[PortIndex.Nmea2000Out].physicallyPresent);
        // MiniIn is not present on the default nHubC.
        Assert.False(all[PortIndex.MiniIn].physicallyPresent);
        // GetAllPortStatus reports presence on both builds, while the single-port call gives it
        // only on build 120, not on 119.
        Assert.Equal(portReportsPresence, hub.Device.GetPortStatus(PortIndex.In2).physicallyPresent);

        hub.Device.ClearStatusCounters();
        // ClearStatusCounters resets the byte count to zero.
        Assert.Equal(0, hub.Device.GetPortStatus(PortIndex.Out2).bytesTransferred);
    }

    [Fact]
    public async Task ListenToTraceShowsOnlyTrafficAfterItStarts()
    {
        using var hub = new ConnectedHub(Address);
        var line = NmeaSentence.MakeTxString('$', "GPTXT,01,01,01,NEW");
        // OLD is sent before listening starts, so it must not be the first line seen.
        hub.Device.TransmitData(PortIndex.Out3, NmeaSentence.MakeTxString('$', "GPTXT,01,01,01,OLD"));

        var trace = hub.Device.ListenToTrace(PortIndex.In3);
        hub.Device.TransmitData(PortIndex.Out3, line);

        // Timeout makes a missing line fail the test after five seconds instead of hanging; CR and
        // LF are shown as <CR><LF>.
        Assert.Equal(line.Replace("\r\n", "<CR><LF>"), (await trace.FirstAsync().Timeout(TimeSpan.FromSeconds(5))).AsPrintableString);
    }

    [Fact]
    public void TraceOverflowGivesMissingBytesRecord()
    {
        using var hub = new ConnectedHub(Address);
        // Nine lines of 496 bytes arrive on In4 between fetches; its trace keeps 0x1000 - 8 bytes.
        var chunk = Encoding.ASCII.GetBytes(new string('x', 494) + "\r\n");
        // 9 × 496 = 4464 bytes arrive against 4096 - 8 = 4088 kept, which gives 4464 - 4088 = 376
        // missing bytes.
        for (var i = 0; i < 9; i++)
        {
            hub.Device.TransmitData(PortIndex.In4, chunk);
        }

        Assert.Equal("[376 bytes of data are missing]", hub.Device.ReadTrace(PortIndex.In4).First().AsPrintableString);
        // The missing-bytes record is given once; the next read has none.
        Assert.DoesNotContain(hub.Device.ReadTrace(PortIndex.In4), record => record.AsPrintableString.Contains("missing"));
    }

    [Fact]
    public void ProductionInfoAndCryptoKeyAreStoredWithTheirCrc()
    {
        using var hub = new ConnectedHub(Address);

        // WriteProductionInfo returns the stored record, timestamp and CRC included, and it must
        // equal a fresh read.
        var written = hub.Device.WriteProductionInfo(new ProductionInfo { signature = 0x1234, macOffset = 7 });
        var read = hub.Device.ReadProductionInfo();

        Assert.Equal(written, read);
        Assert.InRange((long)read.timeStamp, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
        var crc = new Crc32();
        // The CRC covers signature, macOffset and timeStamp as their BitConverter bytes, in that
        // order.
        crc.AppendToChecksum([.. BitConverter.GetBytes(0x1234), .. BitConverter.GetBytes(7), .. BitConverter.GetBytes(read.timeStamp)]);
        Assert.Equal(crc.Value, read.crc);

        var key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        hub.Device.WriteCryptoKey(key);
        var frame = hub.Peek((int)MemoryMap.CryptoKeys, 44);
        var keyCrc = new Crc32();
        keyCrc.AppendToChecksum(key);
        // The frame is a 4-byte length of 40, the 32 key bytes, the key's CRC-32 and four zero
        // bytes, 44 bytes in all.
        Assert.Equal([.. BitConverter.GetBytes(40), .. key, .. BitConverter.GetBytes(keyCrc.Value), 0, 0, 0, 0], frame);
        // A 16-byte key is refused.
        Assert.Throws<ArgumentException>(() => hub.Device.WriteCryptoKey(new byte[16]));
    }

    [Fact]
    public void EchoTestPassesBeforeAndAfterReboot()
    {
        using var hub = new ConnectedHub(Address);

        Assert.True(hub.Device.EchoTest());
        hub.Device.Reboot();
        Assert.True(hub.Device.EchoTest());
    }

    [Fact]
    public void I2CReadAndSpiWriteAnswerFromTheEchoPage()
    {
        using var hub = new ConnectedHub(Address);
        // EchoTest runs first so the echo page holds data to compare against.
        hub.Device.EchoTest();
        var echo = hub.Device.ReadEchoBuffer();

        // The I2C read returns the first 2 echo bytes and the SPI write returns the first 6.
        Assert.Equal(echo[..2], hub.Device.I2CRead(true, 0x48, [1], 2));
        Assert.Equal(echo[..6], hub.Device.SPIWrite([0x9F], 6));
    }
}

public class SelfTesterJobTests
{
    private const string Address = "127.0.0.4";

    private static async Task<(bool passed, List<string> reports)> RunSelfTest(ConnectedHub hub)
    {
        // A ConcurrentQueue takes reports from whatever thread RunTests reports on.
        var reports = new ConcurrentQueue<string>();
        var passed = await new SelfTester(hub.Connection).RunTests(new Reporter<string>(reports.Enqueue), CancellationToken.None);
        return (passed, reports.ToList());
    }

    [Theory]
    [InlineData("MUX_BUFFER", ProductType.nHubC, "Digital test Both relays on - passed")]
    [InlineData("WASP", ProductType.nHubMini, "Port MiniUart45Tx: Loopback test passed")]
    public async Task SelfTestPassesOnTheFixture(string tag, ProductType productType, string lastStep)
    {
        using var hub = new ConnectedHub(Address, tag, productType);

        var (passed, reports) = await RunSelfTest(hub);

        // The report log is the failure message, so the failing step can be seen.
        Assert.True(passed, string.Join("\n", reports));
        // The last step differs by product: a relay test on nHubC, a MiniUart45 loopback on
        // nHubMini.
        Assert.Equal(lastStep, reports[^1]);
    }

    [Fact]
    public async Task SelfTestReportsTheBrokenLoopback()
    {
        using var hub = new ConnectedHub(Address);
        hub.StandIn.Wiring.Remove(PortIndex.Out3);

        var (passed, reports) = await RunSelfTest(hub);

        Assert.False(passed);
        Assert.Contains("Port Out2: Loopback test passed", reports);
        var expected = new NmeaSentence('$', "Test Sentence On Port Out3").ToTxString().Replace("\r\n", "<CR><LF>");
        // The failure is the last report, showing the expected sentence and an empty actual
        // string.
        Assert.Equal($"Test failed: Received data mismatch - expected '{expected}' actual ''", reports[^1]);
    }
}

public class SystemSnapshotJobTests
{
    [Fact]
    public async Task SnapshotReportsStatusTraceAndConfiguration()
    {
        using var hub = new ConnectedHub("127.0.0.5");
        var config = new SystemConfiguration { ApplicationTag = "MUX_BUFFER", ProjectTitle = "Snapshot bridge" };
        config.Input1.Label = "GPS";
        hub.Device.WriteConfiguration(config);
        var line = NmeaSentence.MakeTxString('$', "GPTXT,01,01,01,SNAP");
        // Traffic arrives on In1 once the recording has started; the recording lasts long enough for
        // the trace polls to catch it even when the thread pool is slow to start them.
        var arrived = 0;
        var progress = new Reporter<int>(_ =>
        {
            // Interlocked.Exchange lets only the first progress report send the line, even when
            // reports arrive on several threads.
            if (Interlocked.Exchange(ref arrived, 1) == 0)
            {
                hub.Device.TransmitData(PortIndex.In1, line);
            }
        });

        var report = await new SystemSnapshot(hub.Device).Record(TimeSpan.FromSeconds(2), CancellationToken.None, progress);

        // MAC 02007F000005 is 02 00 followed by the bytes of 127.0.0.5.
        Assert.Contains("nHub: HW nHubC, software build 120, MAC 02007F000005", report);
        Assert.Contains($"Port: In1 (GPS){Environment.NewLine}{line.Replace("\r\n", "<CR><LF>")}", report);
        var finalStatus = report[report.IndexOf("Final status:")..];
        // In the final status table, names are right-aligned to 25 characters and counts to 10.
        Assert.Contains($"{"bytesTransferred",25},{line.Length,10},", finalStatus);
        Assert.Contains("Snapshot bridge", finalStatus[finalStatus.IndexOf("Current Configuration")..]);

        // A cancelled recording releases its trace subscriptions, so they no longer drain In1's trace.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new SystemSnapshot(hub.Device).Record(TimeSpan.FromSeconds(2), new CancellationToken(true), progress));
        hub.Device.TransmitData(PortIndex.In1, line);
        // The pause gives any left-over subscription time to drain In1's trace before the trace is
        // read.
        await Task.Delay(300);
        // The trace is read five times and joined, so the line is found even if it spans fetches.
        Assert.Contains(line.Replace("\r\n", "<CR><LF>"), string.Concat(Enumerable.Range(0, 5).SelectMany(_ => hub.Device.ReadTrace(PortIndex.In1)).Select(r => r.AsPrintableString)));
    }
}

public class DisplayUpgradeJobTests
{
    [Fact]
    public async Task DisplayFirmwareReachesTheDisplayPortAsPamxSentences()
    {
        using var hub = new ConnectedHub("127.0.0.6");
        var image = new byte[300];
        new Random(3).NextBytes(image);
        var reports = new List<ProgressReport>();

        await new UsbDisplayInterface(hub.Device).UpgradeFirmwareAsync(new FirmwareEntry { Tag = "DISPLAY", ImageB = image }, new Reporter<ProgressReport>(reports.Add));

        var sentences = new List<NmeaSentence>();
        // The trace is read ten times, and the PAMX sentences from all fetches are gathered in
        // order.
        for (var fetch = 0; fetch < 10; fetch++)
        {
            sentences.AddRange(hub.Device.ReadTrace(PortIndex.Display).Select(record => record.AsMessage).OfType<NmeaSentence>().Where(s => s.MessageType.StartsWith("PAMX")));
        }
        // One erase, 17 writes and one copy: 16 writes carry the image as hex in token 3, and the
        // 17th carries the address only.
        Assert.Equal(["PAMXESFL", .. Enumerable.Repeat("PAMXWRFL", 17), "PAMXCPFL"], sentences.Select(s => s.MessageType).ToArray());
        Assert.Equal("PAMXESFL,-1,4325376,131072", sentences[0].NakedSentence);
        // The joined hex is cut to the 300-byte image length before comparing.
        Assert.Equal(image, Convert.FromHexString(string.Concat(sentences.Skip(1).Take(16).Select(s => s.Token(3))))[..image.Length]);
        Assert.Equal("PAMXWRFL,-1,4325376", sentences[17].NakedSentence);
        var crc = new Crc32();
        crc.AppendToChecksum(image);
        // The copy sentence carries the image length, 300, and the image's CRC-32.
        Assert.Equal($"PAMXCPFL,-1,4194304,4325376,300,{crc.Value}", sentences[18].NakedSentence);
        Assert.Equal(new[] { 0, 0, 100 }, reports.Select(r => r.Percentage));
    }
}

public class EquipmentScanJobTests
{
    [Fact]
    public async Task FindEquipmentAsksEachClaimingDeviceForProductInformation()
    {
        using var hub = new ConnectedHub("127.0.0.7");
        const ulong name = 0xC0_32_81_00_22_A0_00_2Aul;
        // A single-frame ISO address claim, PGN 60928, from source 35 to the global address 0xFF,
        // with the 8-byte NAME as data at offset 8.
        var claim = N2K.MakeSingleFramePacketHeader(6, 35, 60928u | 0xFF, 8);
        BitConverter.GetBytes(name).CopyTo(claim, 8);
        // The claim arrives on Nmea2000In once the scan has seen its own request come back.
        var reports = new ConcurrentQueue<string>();
        var progress = new Reporter<string>(text =>
        {
            // Only the first report injects the claim, which the scan answers with a product
            // information request.
            if (reports.IsEmpty)
            {
                hub.Device.TransmitData(PortIndex.Nmea2000In, claim);
            }
            reports.Enqueue(text);
        });
        var table = new NmeaAddressTable();

        await table.FindEquipment(hub.Device, progress, CancellationToken.None);

        Assert.Contains("Sending ProductInformation request to source 35", reports);
        // Exactly one device at source 35 is recorded, with the NAME from the claim.
        Assert.Equal(name, Assert.Single(table.Devices, device => device.Address == 35).IsoName);
        var sent = hub.Device.ReadTrace(PortIndex.Nmea2000Out).Select(record => record.AsMessage).OfType<DisplayableNmea2000Message>()
                      .Select(message => (message.Message.Id.LookupPGN, message.Message.Id.Destination, message.Data.Span[0] | message.Data.Span[1] << 8 | message.Data.Span[2] << 16));
        // The scan first broadcasts a request for address claims, then asks source 35 for product
        // information, PGN 126996.
        Assert.Equal(new[] { (59904u, (byte)0xFF, 60928), (59904u, (byte)35, 126996) }, sent);
    }
}
