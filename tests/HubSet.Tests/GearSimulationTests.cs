/*
 * Tests the gear simulators and the SimulationSetup that feeds them to a hub. Run subscribes a
 * simulator on a HistoricalScheduler, so each test moves time by hand and reads what was emitted
 * as text. Sentences parses that text back into NMEA sentences and fails on any line that does not
 * parse. The library tests cover every registered simulator, the replay and GPS tests check
 * particular outputs and GpsPosition parsing, and the last test activates a setup against an
 * NHubStandIn on a loopback address and watches the port traces.
 */
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using nHubLib;
using nHubLib.DeviceComms;
using nHubLib.EthernetComms;
using nHubLib.GearSimulation;
using nHubStandIn;
using Xunit;

namespace HubSet.Tests;

public class GearSimulationTests
{
    /// <summary>
    /// A complete sentence with its checksum. TrimEnd drops the line ending that MakeTxString adds,
    /// so replay simulators can send it as given.
    /// </summary>
    private static readonly string ValidSentence = NmeaSentence.MakeTxString('$', "GPTXT,01,01,02,HELLO").TrimEnd();

    /// <summary>Subscribes on a virtual clock; each emission is kept as ASCII text.</summary>
    private static (HistoricalScheduler Clock, List<string> Emitted) Run(IPortSource source)
    {
        var clock = new HistoricalScheduler();
        var emitted = new List<string>();
        // Nothing is emitted until the test advances the clock, so emissions can be counted per
        // interval.
        source.ListenToData(clock).Subscribe(data => emitted.Add(Encoding.ASCII.GetString(data.ToArray())));
        return (clock, emitted);
    }

    private static NmeaSentence[] Sentences(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => NmeaSentence.TryFromReceivedSentence(line, out var s) ? s : throw new Xunit.Sdk.XunitException($"Invalid sentence: {line}"))
            .ToArray();

    [Fact]
    public void LibraryOffersEveryRegisteredSimulatorWithNullSimulatorFirst()
    {
        var types = new SimulatorLibrary().Simulators.Select(e => e.SimulatorClassType).ToList();

        Assert.Equal(typeof(NullSimulator), types[0]);
        // All 13 registered types but FixedPeriodicSource, which takes its text as an argument.
        Assert.Equal(12, types.Distinct().Count());
        Assert.DoesNotContain(typeof(FixedPeriodicSource), types);
    }

    /// <summary>
    /// One theory case per library entry, keyed by class name; the theory looks the entry up again
    /// by that name, and Single would fail on a repeated name.
    /// </summary>
    public static TheoryData<string> SimulatorNames() => new(new SimulatorLibrary().Simulators.Select(e => e.SimulatorClassType.Name));

    [Theory]
    [MemberData(nameof(SimulatorNames))]
    public void LibrarySimulatorEmitsValidNmeaAtItsInterval(string name)
    {
        var entry = new SimulatorLibrary().Simulators.Single(e => e.SimulatorClassType.Name == name);
        // The cast requires every library simulator to be a DynamicPeriodicSource, which provides
        // Interval.
        var source = (DynamicPeriodicSource)entry.CreateSimulator();
        if (source is ReplaySimulator replay)
        {
            // Replay simulators are given one valid sentence, so their output can be checked like
            // that of the generated ones.
            replay.Text = [ValidSentence];
        }
        var (clock, emitted) = Run(source);

        // One tick short of the first interval. Nothing has been emitted yet, so no emission
        // happens at subscription time.
        clock.AdvanceBy(source.Interval - TimeSpan.FromTicks(1));
        Assert.Empty(emitted);
        // Elapsed time is now exactly three intervals, so emissions fall at 1, 2 and 3 intervals:
        // three in all.
        clock.AdvanceBy(source.Interval * 2 + TimeSpan.FromTicks(1));

        Assert.Equal(3, emitted.Count);
        // NullSimulator still emits on each interval, but its text holds no sentence; every other
        // simulator's emission must hold at least one sentence.
        Assert.All(emitted, text => Assert.Equal(name != nameof(NullSimulator), Sentences(text).Length > 0));
        Assert.False(string.IsNullOrEmpty(source.DescriptionString));
    }

    [Fact]
    public void LineReplayCyclesWrapsAndTakesNewTextWhileRunning()
    {
        var source = new LineReplaySimulator(TimeSpan.FromMilliseconds(100)) { Text = ["a", "b"] };
        var (clock, emitted) = Run(source);

        // At one line per 100 ms, the first 300 ms give a, b, a. The new single-line text then
        // gives c twice, wrapping. Once Text is emptied, the next emission is an empty string
        // rather than no emission.
        clock.AdvanceBy(TimeSpan.FromMilliseconds(300));
        source.Text = ["c"];
        clock.AdvanceBy(TimeSpan.FromMilliseconds(200));
        source.Text = [];
        clock.AdvanceBy(TimeSpan.FromMilliseconds(100));

        var nl = Environment.NewLine;
        Assert.Equal(["a" + nl, "b" + nl, "a" + nl, "c" + nl, "c" + nl, ""], emitted);
    }

    [Fact]
    public void NmeaReplayStripsLineEndTagsAndCompletesBareSentences()
    {
        var ais = NmeaSentence.MakeTxString('!', "AIVDM,1,1,,A,13u?etPv2;0n:dDPwUM1U1Cb069D,0").TrimEnd();
        // Both upper- and lower-case CR/LF tags are stripped. The heading sentence has no $ or
        // checksum and gets them added; the AIS sentence already has them and gains only the line
        // ending.
        var source = new NmeaReplaySimulator(TimeSpan.FromSeconds(1)) { Text = ["GPHDT,12.5,T<CR><LF>", ais + "<cr><lf>"] };
        var (clock, emitted) = Run(source);

        clock.AdvanceBy(TimeSpan.FromSeconds(3));

        Assert.Equal(NmeaSentence.MakeTxString('$', "GPHDT,12.5,T"), emitted[0]);
        Assert.Equal(ais + Environment.NewLine, emitted[1]);
        // The third second wraps back to the first line.
        Assert.Equal(emitted[0], emitted[2]);
        Assert.All(emitted, text => Assert.Single(Sentences(text)));
    }

    [Fact]
    public void UpdatedParametersChangeTheSimulatorsOutput()
    {
        // A SimulationEntry wraps a simulator made by the library. GetParameters lists the
        // simulator's settable properties, and UpdateParameters writes the changed values back
        // into the source.
        var entry = new SimulationEntry { PortIndex = PortIndex.Out1, Source = new SimulatorLibraryEntry(typeof(ConstantCourseGpsSimulator)).CreateSimulator() };
        var parameters = entry.GetParameters().ToList();
        Assert.Equal(["Course", "Speed"], parameters.Select(p => p.PropertyName).Order());
        Assert.All(parameters, p => Assert.Equal(typeof(double), p.PropertyType));

        parameters.Single(p => p.PropertyName == "Course").Value = 90.0;
        parameters.Single(p => p.PropertyName == "Speed").Value = 60.0;
        entry.UpdateParameters(parameters);
        var (clock, emitted) = Run(entry.Source);
        clock.AdvanceBy(TimeSpan.FromSeconds(2));

        // The longitude step expected below is one second of travel, which places consecutive
        // emissions one second apart.
        var first = Sentences(emitted[0]).Single();
        var second = Sentences(emitted[1]).Single();
        // Token 7 is speed and token 8 is course, as text with one decimal. Latitude begins at
        // token 3, as for the RMC sentence in the theory below.
        Assert.Equal("90.0", first.Token(8));
        Assert.Equal("60.0", first.Token(7));
        // Starts at Portsmouth Docks and runs east: one minute at 60 knots is one nautical mile.
        var start = new GpsPosition(first, 3);
        var next = new GpsPosition(second, 3);
        Assert.Equal(50.80583, start.Latitude, 0.0001);
        Assert.Equal(-1.10770, start.Longitude, 0.0001);
        Assert.Equal(start.Latitude, next.Latitude, 0.0001);
        // At 60 knots, one second covers 1/60 nautical mile, which is 1/3600 degree of arc.
        // Heading east at latitude 50.806°, where the cosine is about 0.632, longitude grows by
        // about 0.00044° while latitude stays the same.
        Assert.Equal(1 / 3600.0 / Math.Cos(50.80583 * Math.PI / 180), next.Longitude - start.Longitude, 0.0001);
    }

    [Theory]
    [InlineData("GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W", 3, 48.1173, 11.516667)]
    [InlineData("GPGLL,4916.45,S,12311.12,W,225444,A", 1, -49.274167, -123.185333)]
    [InlineData("GPGGA,123519,0030.000,S,00015.000,E,1,08,0.9,545.4,M,46.9,M,,", 2, -0.5, 0.25)]
    public void GpsPositionReadsSignedDegreesFromSentence(string naked, int latitudeOffset, double latitude, double longitude)
    {
        var position = new GpsPosition(new NmeaSentence('$', naked), latitudeOffset);

        Assert.Equal(latitude, position.Latitude, 0.000001);
        Assert.Equal(longitude, position.Longitude, 0.000001);
    }

    [Fact]
    public void GpsPositionFromSentenceWithoutFixThrows()
    {
        // TraceWindow swallows this, so double-clicking an RMC with no fix opens nothing.
        Assert.Throws<FormatException>(() => new GpsPosition(new NmeaSentence('$', "GPRMC,123519,V,,,,,,,230394,,"), 3));
    }

    [Fact]
    public async Task ActivatedSimulationsReachTheirPortsTraceUntilRemoved()
    {
        using var standIn = new NHubStandIn(IPAddress.Parse("127.0.0.40"));
        standIn.Start();
        using var connection = new ConnectionManager();
        connection.ConfigureForDevice(NetworkDeviceFinder.FindDeviceInformation(standIn.Address));
        var device = new nHubDevice(connection);
        var setup = new SimulationSetup();
        setup.AddSimulator(PortIndex.Out1, new NmeaReplaySimulator(TimeSpan.FromMilliseconds(20)) { Text = ["GPTXT,01,01,01,KEPT"] });
        setup.AddSimulator(PortIndex.Out2, new NmeaReplaySimulator(TimeSpan.FromMilliseconds(20)) { Text = ["HEHDT,12.5,T"] });
        // A second simulation on Out2; only the heading replay sends sentences on that port.
        setup.AddSimulator(PortIndex.Out2, new NullSimulator());

        try
        {
            setup.Activate(connection);
            var arrived = await device.ListenToTrace(PortIndex.Out2).FirstAsync().Timeout(TimeSpan.FromSeconds(5));
            // The trace's printable form spells the line ending out as <CR><LF> text.
            Assert.Equal(NmeaSentence.MakeTxString('$', "HEHDT,12.5,T").Replace("\r\n", "<CR><LF>"), arrived.AsPrintableString);

            // Index 0 on Out2 is the heading replay, though it is the second simulation overall.
            Assert.True(setup.TryRemoveSimulationOnPort(PortIndex.Out2, 0));
            // After the removal, the NullSimulator has moved to index 0, so index 1 no longer
            // exists.
            Assert.False(setup.TryRemoveSimulationOnPort(PortIndex.Out2, 1));
            Assert.IsType<NullSimulator>(Assert.Single(setup.SimulatorsOnPort(PortIndex.Out2)).Source);
            // The removal reaches the connection only when the setup is activated again.
            setup.Activate(connection);
            // Gives the old heading subscription time to stop before Out2 is watched.
            await Task.Delay(100);

            // Subscribed before the 300 ms wait below, so both ports are watched over the same
            // window.
            var kept = device.ListenToTrace(PortIndex.Out1).FirstAsync().Timeout(TimeSpan.FromSeconds(5));
            // Nothing reaches Out2's trace within 300 ms, although the NullSimulator is still on
            // that port.
            var stopped = await device.ListenToTrace(PortIndex.Out2).TakeUntil(DateTimeOffset.Now.AddMilliseconds(300)).ToList();
            Assert.Contains("KEPT", (await kept).AsPrintableString);
            Assert.Empty(stopped);
        }
        finally
        {
            // With nothing left to run, activating again ends the last subscriptions; a send
            // already under way finishes before the connection is disposed.
            while (setup.TryRemoveSimulationOnPort(PortIndex.Out1, 0) | setup.TryRemoveSimulationOnPort(PortIndex.Out2, 0)) { }
            setup.Activate(connection);
            await Task.Delay(50);
        }
    }
}
