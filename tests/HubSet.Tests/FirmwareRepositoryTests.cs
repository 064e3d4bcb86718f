/*
 * Exercises the three firmware repositories: each library's entry count, the default
 * configurations its builders produce, and its bootloader and display firmware entries. Most tests
 * fetch an entry by tag through Default and read single fields of the built SystemConfiguration.
 * Routing is compared with output masks built by CreateOutputMask, and addresses are compared as
 * numbers built by IP2Uint.
 */
using FirmwareRepository;
using nHubLib;
using nHubLib.DeviceComms;
using nHubLib.Firmware;
using Xunit;
using static nHubLib.PortUtilities;

namespace HubSet.Tests;

public class FirmwareRepositoryTests
{
    /// <summary>
    /// Builds the default configuration for the entry with this tag. Single throws if the tag is
    /// missing or repeated, which fails the test.
    /// </summary>
    private static SystemConfiguration Default(IFirmwareLibrary library, string tag) =>
        library.Entries.Single(e => e.Tag == tag).BuildDefaultConfig();

    [Theory]
    [InlineData(typeof(AISFirmwareLibrary), 6)]
    [InlineData(typeof(WaspFirmwareLibrary), 11)]
    [InlineData(typeof(StandardFirmwareLibrary), 17)]
    public void EveryEntryBuildsDefaultConfigurationsWithItsOwnTag(Type libraryType, int entries)
    {
        // Each library is made through its public parameterless constructor; the three counts add
        // up to the 34 entries of the combined library.
        var library = (IFirmwareLibrary)Activator.CreateInstance(libraryType)!;

        Assert.Equal(entries, library.Entries.Count());
        foreach (var entry in library.Entries)
        {
            // An entry with several builders yields one configuration per builder, each called
            // with the entry's tag. Every other entry yields only its default.
            var configs = entry.MultipleConfigBuilders
                ? entry.ConfigBuilders.Select(builder => builder.Builder(entry.Tag))
                : [entry.BuildDefaultConfig()];
            // Every configuration, from every builder, must carry the tag of the entry that built
            // it.
            Assert.All(configs, config => Assert.Equal(entry.Tag, config.ApplicationTag));
        }
    }

    [Fact]
    public void AisDefaultsRouteAisInToOut1AndNumberTheCards()
    {
        var library = new AISFirmwareLibrary();

        var card2 = Default(library, "AISGATE2");
        Assert.Equal("AIS IN", card2.Input1.Label);
        // Masks are bit sets combined with OR, so AIS IN on card 2 is routed to both In6 and Out1.
        Assert.Equal(CreateOutputMask(PortIndex.In6) | CreateOutputMask(PortIndex.Out1), card2.Input1.OutputMask);
        Assert.Equal(IP2Uint("192.168.20.2"), card2.Ethernet.IpAddress);
        // Card 2 gets TCP client port 23, and card 1 port 22.
        Assert.Equal(23, card2.Ethernet.TcpClientPort);
        Assert.Equal(22, Default(library, "AISGATE1").Ethernet.TcpClientPort);
        Assert.Equal("GPS IN", Default(library, "AISGATE3").Input2.Label);

        var remote = Default(library, "AISGATE5");
        Assert.Equal(("FROM SAT", 19200), (remote.MiniIn.Label, remote.MiniIn.BaudRate));
        Assert.Equal(IP2Uint("192.168.20.5"), remote.Ethernet.IpAddress);
        Assert.Equal(CreateOutputMask(PortIndex.Out1), Default(library, "AISGATE6").Ethernet.OutputMask);
        Assert.True(library.Entries.Single(e => e.Tag == "AISGATE5").SupportsProductType(ProductType.nHubMini));
    }

    [Fact]
    public void WaspDefaultsGiveEachBoardItsAddressAndPorts()
    {
        var library = new WaspFirmwareLibrary();

        var carapace = Default(library, "CARAPACE");
        Assert.Equal(CreateOutputMask(PortIndex.MiniUart01Tx), carapace.Gnss.OutputMask);
        Assert.Equal(("AIS", CreateOutputMask(PortIndex.In3)), (carapace.MiniUart23.Label, carapace.MiniUart23.OutputMask));
        Assert.Equal(IP2Uint("172.16.0.9"), carapace.Ethernet.IpAddress);

        var caramel = Default(library, "CARAMEL");
        Assert.Equal(("FROM GNSS", 115200), (caramel.Input2.Label, caramel.Input2.BaudRate));
        Assert.Equal(IP2Uint("172.16.0.8"), caramel.Ethernet.IpAddress);

        var powerHub = library.Entries.Single(e => e.Tag == "POWERHUB");
        var hotel = powerHub.ConfigBuilders[1].Builder(powerHub.Tag);
        Assert.Equal(IP2Uint("172.17.0.11"), hotel.Ethernet.IpAddress);
        Assert.Equal(("FLIR", 200, true), (hotel.PowerOut1.Label, hotel.PowerOut1.CurrentLimitTenths, hotel.PowerOut1.DefaultOn));
        Assert.Equal(IP2Uint("172.16.0.11"), powerHub.ConfigBuilders[0].Builder(powerHub.Tag).Ethernet.IpAddress);
    }

    [Fact]
    public void StandardDefaultsRouteAndLabelAsTheirBuildersSay()
    {
        var library = new StandardFirmwareLibrary();

        var apnt = Default(library, "APNT");
        Assert.Equal(("RS1 IN", CreateOutputMask(PortIndex.EthernetOut)), (apnt.Input1.Label, apnt.Input1.OutputMask));
        Assert.Equal(IP2Uint("192.168.255.10"), apnt.Ethernet.IpAddress);

        var posShield = Default(library, "POSSHIELD");
        Assert.Equal(CreateOutputMask(PortIndex.Out3) | CreateOutputMask(PortIndex.Out4), posShield.Gnss.OutputMask);

        var iec = Default(library, "IEC_HUB");
        // The NMEA 2000 device labels come back in their configured order.
        Assert.Equal(["OP50_P", "OP50_S", "MFD_P", "MFD_S"], iec.Nmea2000.DeviceLabels);
        Assert.Equal(("TO FLIR", "FROM AIS", 38400), (iec.Output1.Label, iec.Input1.Label, iec.Input1.BaudRate));
        Assert.Equal(IP2Uint("172.16.1.9"), Default(library, "RASP").Ethernet.IpAddress);
        // The entries whose tags CreateApplicationWindow builds a window for.
        Assert.Equal(["DEAD_RECKON", "IEC_HUB"], library.Entries.Where(e => e.HasApplicationWindow).Select(e => e.Tag));
    }

    [Fact]
    public void BootloaderAndDisplayFirmwareAsEachLibraryDefinesThem()
    {
        var ais = new AISFirmwareLibrary().Bootloader();
        // Assert.Same compares array identity. The AIS bootloader shares one image object between
        // nHubC and nHubMini and keeps a separate one for nHubB.
        Assert.Same(ais.GetImage(ProductType.nHubC, false), ais.GetImage(ProductType.nHubMini, false));
        Assert.NotSame(ais.GetImage(ProductType.nHubB, false), ais.GetImage(ProductType.nHubC, false));
        Assert.StartsWith("PLACEHOLDER", System.Text.Encoding.ASCII.GetString(ais.GetImage(ProductType.nHubB, false)));
        // The AIS and Wasp libraries define no display firmware, so DisplayFirmware returns null
        // for them.
        Assert.Null(new AISFirmwareLibrary().DisplayFirmware());

        var wasp = new WaspFirmwareLibrary().Bootloader();
        Assert.Equal("BOOTLOADER", wasp.Tag);
        Assert.True(wasp.SupportsProductType(ProductType.nHubMini));
        Assert.False(wasp.SupportsProductType(ProductType.nHubC));
        Assert.Null(new WaspFirmwareLibrary().DisplayFirmware());

        var standard = new StandardFirmwareLibrary();
        var boot = standard.Bootloader();
        // The standard bootloader also shares one image between nHubC and nHubMini, like the AIS
        // one.
        Assert.Same(boot.GetImage(ProductType.nHubC, false), boot.GetImage(ProductType.nHubMini, false));
        var display = standard.DisplayFirmware();
        Assert.Equal("DISPLAY", display.Tag);
        Assert.True(display.SupportsProductType(ProductType.nHubB));
        Assert.False(display.SupportsProductType(ProductType.nHubC));
    }
}
