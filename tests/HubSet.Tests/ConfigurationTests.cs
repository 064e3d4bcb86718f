/*
 * Checks SystemConfiguration. A configuration built by MakeConfiguration must keep its settings
 * through the binary device format and through a settings file, and AssertSameSettings judges
 * both. Further facts check that routing one port leaves the others at their default mask and
 * which ports share one config object. They also check how a FirmwareEntry chooses between its
 * config builders.
 */
using nHubLib;
using nHubLib.Firmware;
using Xunit;

namespace HubSet.Tests;

public class ConfigurationTests
{
    private static SystemConfiguration MakeConfiguration()
    {
        var config = new SystemConfiguration { ApplicationTag = "MUX_BUFFER", ProjectTitle = "Bridge", ApplicationDataBlock = [1, 2, 3, 250] };
        config.Input3.BaudRate = 38400;
        config.Input3.Label = "GPS";
        config.Input3.OutputMask = PortUtilities.CreateOutputMask(PortIndex.Out2);
        config.Input4.BackupForInput = PortIndex.In3;
        config.Input5.OutputMask = uint.MaxValue;
        config.Relay1.ActivityTimeoutMilliseconds = 0;
        config.Input6.ActivityTimeoutMilliseconds = 0;
        config.Ethernet.UdpListeningPort = 2000;
        // Slot 1 links the label to the device NAME set on the next line, so after the round trip
        // the label is found by that NAME.
        config.Nmea2000.SetDeviceLabel(1, "Plotter");
        config.Nmea2000.SetKnownDevice(1, 0x1234_5678_9ABC_DEF0);
        config.Relay2.Label = "Alarm";
        config.PowerOut4.CurrentLimitTenths = 25;
        return config;
    }

    private static void AssertSameSettings(SystemConfiguration expected, SystemConfiguration actual)
    {
        Assert.Equal(expected.ApplicationTag, actual.ApplicationTag);
        Assert.Equal(expected.ProjectTitle, actual.ProjectTitle);
        Assert.Equal(expected.ApplicationDataBlock, actual.ApplicationDataBlock);
        Assert.Equal(38400, actual.Input3.BaudRate);
        Assert.Equal("GPS", actual.Input3.Label);
        Assert.Equal(expected.Input3.OutputMask, actual.Input3.OutputMask);
        Assert.Equal(uint.MaxValue, actual.Input5.OutputMask);
        // Relay1 and Input6 timeouts were set to zero, and zero must read back as zero.
        Assert.Equal((0, 0), (actual.Relay1.ActivityTimeoutMilliseconds, actual.Input6.ActivityTimeoutMilliseconds));
        Assert.Equal(PortIndex.In3, actual.Input4.BackupForInput);
        // Input5.BackupForInput and Output1.BaudRate were never set, so these lines check that
        // their defaults, Invalid and 4800, come through as well.
        Assert.Equal(PortIndex.Invalid, actual.Input5.BackupForInput);
        Assert.Equal(4800, actual.Output1.BaudRate);
        Assert.Equal(2000, actual.Ethernet.UdpListeningPort);
        Assert.Equal("Plotter", actual.Nmea2000.GetDeviceLabel(0x1234_5678_9ABC_DEF0));
        Assert.Equal("Alarm", actual.Relay2.Label);
        Assert.Equal(25, actual.PowerOut4.CurrentLimitTenths);
    }

    [Fact]
    public void DeviceFormatRoundTripKeepsSettings()
    {
        var config = MakeConfiguration();
        var data = config.Serialize();
        // Placing the data 4 bytes into a larger array checks that Deserialize honours its offset
        // and length instead of reading from the array start.
        var block = new byte[data.Length + 4];
        data.CopyTo(block, 4);

        AssertSameSettings(config, SystemConfiguration.Deserialize(block, 4, data.Length));
    }

    [Fact]
    public void SettingsFileRoundTripKeepsSettings()
    {
        var config = MakeConfiguration();
        var file = Path.GetTempFileName();
        try
        {
            config.SaveToFile(file);
            // The saved file holds the title as a JSON property.
            Assert.Contains("\"ProjectTitle\": \"Bridge\"", File.ReadAllText(file));
            AssertSameSettings(config, SystemConfiguration.LoadFromFile(file));
        }
        finally
        {
            // The temp file is removed even when an assertion fails.
            File.Delete(file);
        }
    }

    [Fact]
    public void RoutingAPortChangesThatPortOnly()
    {
        var config = new SystemConfiguration();
        // Every port's mask starts as all ones, so toggling the Out5 bit clears it; the expected
        // value shows Out5 is bit 4.
        config.GetPortConfig(PortIndex.In2).OutputMask ^= PortUtilities.CreateOutputMask(PortIndex.Out5);

        Assert.Equal(~(1u << 4), config.Input2.OutputMask);
        // NMEA 2000 and Ethernet ports are left out of the all-ones check.
        Assert.All(PortUtilities.AllNHubPorts.Where(port => port != PortIndex.In2 && !port.IsNmea2000() && !port.IsEthernet()),
                   port => Assert.Equal(uint.MaxValue, config.GetPortConfig(port).OutputMask));
        // Both MiniUart23 directions resolve to the single MiniUart23 object, so a change made
        // through either one affects both.
        Assert.Same(config.MiniUart23, config.GetPortConfig(PortIndex.MiniUart23Rx));
        Assert.Same(config.GetPortConfig(PortIndex.MiniUart23Rx), config.GetPortConfig(PortIndex.MiniUart23Tx));
        Assert.Same(config.Nmea2000, config.GetPortConfig(PortIndex.Nmea2000Out));
        // Display has no port config, so asking for it throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => config.GetPortConfig(PortIndex.Display));
    }

    [Fact]
    public void DefaultConfigurationComesFromTheEntrysBuilders()
    {
        var plain = new FirmwareEntry { Tag = "APP" };
        // With no builders, the default config just carries the entry's tag.
        Assert.Equal("APP", plain.BuildDefaultConfig().ApplicationTag);

        // The builder receives the entry's tag, so its result has ApplicationTag ONE.
        var one = new FirmwareEntry { Tag = "ONE", ConfigBuilders = [new ConfigBuilder("Only", tag => new SystemConfiguration { ApplicationTag = tag, ProjectTitle = "only" })] };
        Assert.Equal("only", one.BuildDefaultConfig().ProjectTitle);
        Assert.Equal("ONE", one.BuildDefaultConfig().ApplicationTag);

        var several = new FirmwareEntry { Tag = "TWO", ConfigBuilders = [new ConfigBuilder("A", _ => new SystemConfiguration()), new ConfigBuilder("B", _ => new SystemConfiguration())] };
        Assert.True(several.MultipleConfigBuilders);
        // With two builders there is no single default, so BuildDefaultConfig throws;
        // MultipleConfigBuilders reports this case beforehand.
        Assert.Throws<InvalidOperationException>(() => several.BuildDefaultConfig());
    }
}
