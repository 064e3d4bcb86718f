/*
 * Round-trips two application configuration blocks through their binary forms. The tests check the
 * byte layout, the sorting and capping of the dead-reckoning speed map, and that a corrupted or
 * truncated block reads back as defaults.
 */
using FirmwareRepository.Applications.DeadReckon;
using FirmwareRepository.ConfigForm;
using Xunit;

namespace HubSet.Tests;

public class ApplicationConfigTests
{
    [Fact]
    public void AisGateConfigRoundTripsWithTheNameInAisSixBitCharacters()
    {
        var binary = new AisGateConfig { MMSI = 235012345, IMO = 9074729, Name = "Sea Witch-2" }.ToBinary();

        Assert.Equal(36, binary.Length);
        // Name characters are stored as six-bit values from byte 16: S 19, E 5, A 1, space 32, W
        // 23; lower case is read back in upper case.
        Assert.Equal([19, 5, 1, 32, 23], binary[16..21]);   // "SEA W"
        // Eleven characters fill bytes 16 to 26, and the rest of the 36 bytes are zero, the
        // six-bit '@'.
        Assert.All(binary[27..36], b => Assert.Equal(0, b));  // padding '@'

        var read = AisGateConfig.FromBinary(binary);
        Assert.Equal((235012345u, 9074729u, "SEA WITCH-2"), (read.MMSI, read.IMO, read.Name));

        // Flipping a bit of byte 0 makes FromBinary return an empty config rather than throw.
        binary[0] ^= 1;
        var wrong = AisGateConfig.FromBinary(binary);
        Assert.Equal((0u, 0u, (string?)null), (wrong.MMSI, wrong.IMO, wrong.Name));
    }

    [Fact]
    public void DeadReckonConfigRoundTrips()
    {
        var config = new DeadReckonConfig { LogThreshold = 2.5f };
        config.ImportSpeedMap([new MapEntry { Rpm = 2000, SpeedKnots = 8.5f }, new MapEntry { Rpm = 1000, SpeedKnots = 5f }]);
        var binary = config.MakeBinary();

        Assert.Equal(412, binary.Length);
        var read = new DeadReckonConfig(binary);
        Assert.Equal(2.5f, read.LogThreshold);
        Assert.Equal(config.SpeedMap, read.SpeedMap);
        // Entries come back sorted by Rpm after a leading zero entry, followed by EndStop and then
        // unused zero entries.
        Assert.Equal([0, 1000, 2000, MapEntry.EndStop.Rpm, 0], read.SpeedMap[..5].Select(e => e.Rpm));

        // A block cut to 408 bytes reads as defaults, as does one with byte 0 changed.
        Assert.Equal(0f, new DeadReckonConfig(binary[..408]).LogThreshold);
        binary[0] ^= 1;
        Assert.Equal(0f, new DeadReckonConfig(binary).LogThreshold);
    }

    [Theory]
    [InlineData(48, true)]
    [InlineData(49, false)]
    [InlineData(60, false)]
    public void ImportSpeedMapEndsWithTheEndStopOnlyWhenThereIsRoom(int points, bool endStop)
    {
        var config = new DeadReckonConfig();
        config.ImportSpeedMap(Enumerable.Range(1, points).Reverse().Select(i => new MapEntry { Rpm = i * 100, SpeedKnots = i }));

        Assert.Equal(0, config.SpeedMap[0].Rpm);
        // Slot 0 is the zero entry and slots 1 to 48 hold the points from 100 to 4800 whatever the
        // count. Slot 49 holds EndStop only when 48 points leave it free; with 49 or 60 points it
        // holds the 4900 point, and later points are dropped.
        Assert.Equal(Enumerable.Range(1, 48).Select(i => i * 100), config.SpeedMap[1..49].Select(e => e.Rpm));
        Assert.Equal(endStop ? MapEntry.EndStop : new MapEntry { Rpm = 4900, SpeedKnots = 49 }, config.SpeedMap[49]);
    }
}
