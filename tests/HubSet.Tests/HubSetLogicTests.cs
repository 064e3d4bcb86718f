/*
 * Builds trace messages in two forms: NMEA 0183 sentences from their text, and NMEA 2000 messages
 * read back through the N2K trace reader. It feeds them to MessageFilter and N2KMessageComparer.
 * The form test binds an EthernetConfiguration to the form view model and writes text through the
 * model.
 */
using System.ComponentModel;
using nHubLib;
using nHubLib.NMEA2000.Generation;
using Xunit;

namespace HubSet.Tests;

/// <summary>
/// HubSet's own rules that run without WPF: the trace window's filter and column sort, and the
/// Ethernet form's text fields. UIContext's routing rules are not here: UIContext needs WPF.
/// </summary>
public class HubSetLogicTests
{
    private static INmeaMessage Sentence(string naked) => new NmeaSentence('$', naked);

    /// <summary>
    /// A single-frame message with eight zeroed data bytes, read back through Nmea2000Tests.Read so
    /// that it arrives already decoded.
    /// </summary>
    private static INmeaMessage N2kMessage(byte source, uint pgn) =>
        Nmea2000Tests.Read([N2K.MakeSingleFramePacketHeader(6, source, pgn, 8)]).Single().AsMessage;

    [Fact]
    public void FilterPassesEverythingWhenEmptyAndOtherwiseMatchesATermInTheMessageType()
    {
        INmeaMessage rmc = Sentence("GNRMC,,V,,,,,,,,,,N"), hdt = Sentence("GPHDT,12.5,T");
        INmeaMessage position = N2kMessage(0x23, 129025), heading = N2kMessage(0x23, 127250);

        // Null, empty, and a string of only commas and spaces all count as no filter.
        foreach (var text in new[] { null, "", " , " })
            Assert.All([rmc, hdt, position, heading], message => Assert.True(new MessageFilter(text).MessagePassesFilter(message)));

        // Terms are split on commas with spaces trimmed. rmc matches GNRMC regardless of case, and
        // 129025 matches the position message. The heading message and the HDT sentence match
        // neither term.
        var filter = new MessageFilter("rmc, 129025");
        Assert.True(filter.MessagePassesFilter(rmc));
        Assert.True(filter.MessagePassesFilter(position));
        Assert.False(filter.MessagePassesFilter(hdt));
        Assert.False(filter.MessagePassesFilter(heading));
    }

    [Fact]
    public void ComparerSortsTheClickedColumnInItsDirectionWithAddressesAsNumbers()
    {
        INmeaMessage[] bySource = [N2kMessage(100, 127250), N2kMessage(9, 127250), N2kMessage(35, 127250)];
        // Compared as text, 100 would sort before 35 and 9; compared as numbers, 9 comes first.
        Assert.Equal(["9", "35", "100"], bySource.Order(new N2KMessageComparer("Source", ListSortDirection.Ascending)).Select(m => m.SourceName));
        Assert.Equal(["100", "35", "9"], bySource.Order(new N2KMessageComparer("Source", ListSortDirection.Descending)).Select(m => m.SourceName));

        INmeaMessage[] sentences = [Sentence("GPHDT,12.5,T"), Sentence("GPRMC,,V,,,,,,,,,,N"), Sentence("GPDBT,1,f,0.3,M,0.2,F")];
        // Type descending orders by sentence name: GPRMC, GPHDT, GPDBT.
        Assert.Equal(["GPRMC", "GPHDT", "GPDBT"], sentences.Order(new N2KMessageComparer("Type", ListSortDirection.Descending)).Select(m => m.MessageType));
        // A column the comparer has no key for (Count) keeps the order as it is.
        Assert.Equal(sentences, sentences.Order(new N2KMessageComparer("Count", ListSortDirection.Descending)));
    }

    [Fact]
    public void EthernetFormStoresGoodTextAndKeepsTheOldValueForBadText()
    {
        var configuration = new EthernetConfiguration();
        var form = new EthernetConfigurationFormViewModel { PortConfiguration = configuration };

        form.PortIPAddress = "10.0.0.7";
        form.TcpServerPort = "2000";
        Assert.Equal("10.0.0.7", form.PortIPAddress);
        // The port text reaches the configuration as a number.
        Assert.Equal(2000, configuration.TcpListeningPort);

        var address = configuration.IpAddress;
        // 300 is outside an octet's 0 to 255 range, and port is not a number. Both writes are
        // refused, and the earlier values stay.
        form.PortIPAddress = "10.0.0.300";
        form.TcpServerPort = "port";
        Assert.Equal(address, configuration.IpAddress);
        Assert.Equal(2000, configuration.TcpListeningPort);
    }
}
