/*
 * Checks the AIS decoder against payloads built bit by bit, so each expected value traces back to
 * the field that carries it. Armour and Text pack fields into six-bit text, and Vdm wraps a
 * payload in a checksummed AIVDM sentence. The facts feed those lines through ProcessReceivedLine,
 * then inspect the target queue and the target list. Other cases cover packed binary input and the
 * result codes for lines the decoder cannot use.
 */
using System.Text;
using nHubLib;
using nHubLib.Trace;
using Xunit;

namespace HubSet.Tests;

public class AisDecoderTests
{
    /// <summary>Packs (value, bit count) fields most significant bit first into AIS six-bit armour.</summary>
    private static string Armour(params (long Value, int Bits)[] fields)
    {
        // Fields are first written out as a string of '0' and '1', so fields of any width can sit
        // next to each other without byte alignment.
        var bits = new StringBuilder();
        foreach (var (value, count) in fields)
        {
            for (var i = count - 1; i >= 0; i--)
            {
                bits.Append((value >> i & 1) == 1 ? '1' : '0');
            }
        }
        while (bits.Length % 6 != 0) bits.Append('0');
        var payload = new StringBuilder();
        // The loop reads only whole groups because the bits were zero-padded to a multiple of six
        // just above; the 143 bits of the position report become 144, which is 24 characters.
        for (var i = 0; i < bits.Length; i += 6)
        {
            var sixBits = Convert.ToInt32(bits.ToString(i, 6), 2);
            // Each six-bit value becomes a character by adding 48, or 56 from 40 up, which skips
            // the characters between 'W' and '`': 1 gives '1', 39 gives 'W', 40 gives '`'.
            payload.Append((char)(sixBits < 40 ? sixBits + 48 : sixBits + 56));
        }
        return payload.ToString();
    }

    /// <summary>Six-bit text: '@' 0, 'A'-'Z' 1-26, space 32, digits 48-57; padded with '@'.</summary>
    private static (long, int)[] Text(string text, int length) =>
        text.PadRight(length, '@').Select(c => ((long)(c >= 64 ? c - 64 : c), 6)).ToArray();

    /// <summary>
    /// A count above one adds sequential message id 3 so the parts can be joined; a single sentence
    /// leaves that field empty.
    /// </summary>
    private static string Vdm(int count, int number, string payload) =>
        NmeaSentence.MakeTxString('!', $"AIVDM,{count},{number},{(count > 1 ? "3" : "")},A,{payload},0");

    [Fact]
    public void DecodesPositionReportThenTwoPartStaticReport()
    {
        // The same MMSI in both reports lets the decoder merge them into one target. Negative
        // coordinates go in as two's complement: -45.25 degrees is -27150000 in 1/10000 minutes,
        // masked to 28 bits.
        const uint mmsi = 235009802;
        // Type 1: 12.5 S, 45.25 W in 1/10000 minutes, SOG 10.2 knots, COG 271.3.
        var position = Armour((1, 6), (0, 2), (mmsi, 30), (0, 4), (0, 8), (102, 10), (1, 1),
            ((long)(-45.25 * 600000) & 0xFFFFFFF, 28), ((long)(-12.5 * 600000) & 0x7FFFFFF, 27), (2713, 12), (271, 9), (30, 6));
        // The static report is 232 bits, padded to 234, which is 39 characters, so slicing at 30
        // sends it as a 30-character part 1 and a 9-character part 2.
        var staticData = Armour([(5, 6), (0, 2), (mmsi, 30), (0, 2), (9134270, 30), .. Text("GBXY2", 7), .. Text("SEA BREEZE", 20)]);
        // With EnableTargetQueue set, the position report can be taken back through TryDequeue as
        // well as read from GetTargets.
        var decoder = new AisDecoder { EnableTargetQueue = true };

        Assert.Equal(AisDecoderResult.ProcessedMessage, decoder.ProcessReceivedLine(Vdm(1, 1, position)));
        Assert.True(decoder.TryDequeue(out var snapshot));
        Assert.Equal((-12.5, 10.2, "A"), (Math.Round(snapshot.Location.Latitude, 6), Math.Round(snapshot.SOG, 4), snapshot.Type));
        // Part 1 of 2 is held and reported as IncompleteMessage; only part 2 completes the
        // message.
        Assert.Equal(AisDecoderResult.IncompleteMessage, decoder.ProcessReceivedLine(Vdm(2, 1, staticData[..30])));
        Assert.Equal(AisDecoderResult.ProcessedMessage, decoder.ProcessReceivedLine(Vdm(2, 2, staticData[30..])));

        // Both reports updated the same target, so there is exactly one, with position, speed and
        // course from type 1 and name and IMO from type 5.
        var target = Assert.Single(decoder.GetTargets());
        Assert.Equal(mmsi, target.MMSI);
        Assert.Equal(-12.5, target.Location.Latitude, 0.000001);
        Assert.Equal(-45.25, target.Location.Longitude, 0.000001);
        Assert.Equal(10.2, target.SOG, 0.0001);
        Assert.Equal(271.3, target.COG, 0.0001);
        Assert.Equal("SEA BREEZE", target.Name);
        Assert.Equal(9134270u, target.IMO);
    }

    [Fact]
    public void PackedBinaryIgnoresTrailingBitsShortOfASixBitByte()
    {
        var decoder = new AisDecoder();

        // 32 bits hold five whole six-bit groups, all ones, so five values of 63; the last 2 bits
        // are dropped.
        decoder.ProcessPackedBinary([0xFF, 0xFF, 0xFF, 0xFF]);

        Assert.Equal(new byte[] { 63, 63, 63, 63, 63 }, decoder.GetDecodedBytes());
    }

    /// <summary>
    /// The third line has a hand-written checksum of 00 rather than one computed by MakeTxString,
    /// and is rejected as invalid, not as irrelevant.
    /// </summary>
    public static TheoryData<string, AisDecoderResult> Rejected => new()
    {
        // A '$' sentence is valid NMEA but not AIS.
        { NmeaSentence.MakeTxString('$', "GPHDT,12.5,T"), AisDecoderResult.IrrelevantLine },
        // VDO (own ship) is skipped unless ProcessVDO is set.
        { NmeaSentence.MakeTxString('!', "AIVDO,1,1,,A,13u?etPv2;0n:dDPwUM1U1Cb069D,0"), AisDecoderResult.IrrelevantLine },
        { "!AIVDM,1,1,,A,13u?etPv2;0n:dDPwUM1U1Cb069D,0*00", AisDecoderResult.InvalidMessage },
        // Part 2 with no part 1 before it.
        { Vdm(2, 2, "0000"), AisDecoderResult.InvalidMessage },
        // A type 1 payload far too short for its fields.
        { Vdm(1, 1, "1000"), AisDecoderResult.InvalidMessage },
    };

    [Theory]
    [MemberData(nameof(Rejected))]
    public void ReportsLinesItCannotUse(string line, AisDecoderResult expected)
    {
        var decoder = new AisDecoder();

        Assert.Equal(expected, decoder.ProcessReceivedLine(line));
        // No rejected line may leave a target behind.
        Assert.Empty(decoder.GetTargets());
    }
}
