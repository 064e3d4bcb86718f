// Stand-in for the Industrial2K library (no registry serves it), written from nHubLib's callers.
using System.Text;

namespace Industrial2K;

/// <summary>
/// A complete NMEA 2000 message: one frame, or the reassembled data of a fast-packet sequence.
/// Fields are read from the PGN's layout in <see cref="PgnDatabase"/>.
/// </summary>
public class NMEA2000Message
{
    internal NMEA2000Message(NMEA2000Id id, ReadOnlyMemory<byte> data, int frameCount)
    {
        Id = id;
        Data = data;
        FrameCount = frameCount;
    }

    public NMEA2000Id Id { get; }
    public byte Source => Id.Source;
    public ReadOnlyMemory<byte> Data { get; }
    public int FrameCount { get; }

    /// <summary>
    /// Reads count bits (up to 64) from bit position start, least significant bit first; bits past
    /// the end of the data throw.
    /// </summary>
    public ulong GetBits(int start, int count)
    {
        ArgumentOutOfRangeException.ThrowIfGreaterThan(count, 64);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(start + count, Data.Length * 8, nameof(start));
        var data = Data.Span;
        ulong value = 0;
        for (var i = 0; i < count; i++)
        {
            var bit = start + i;
            if (((data[bit >> 3] >> (bit & 7)) & 1) != 0)
                value |= 1UL << i;
        }
        return value;
    }

    /// <summary>All fields but the reserved ones as "Name: value", separated by ", ".</summary>
    public string ExpandFields()
    {
        var pgn = Definition();
        return string.Join(", ", Enumerable.Range(0, pgn.Fields.Length)
                                           .Where(i => pgn.Fields[i].Kind != FieldKind.Reserved)
                                           .Select(i => $"{pgn.Fields[i].Name}: {FieldText(pgn, i)}"));
    }

    /// <summary>A lookup field's name for its code; a code the table lacks gives its number.</summary>
    public string GetLookupValue(int field) => FieldText(Definition(), field);

    /// <summary>A text field without its padding (0x00, 0xFF, spaces or '@').</summary>
    public string GetFieldText(int field) => FieldText(Definition(), field);

    private PgnDefinition Definition() =>
        PgnDatabase.TryGetPgn(this, out var pgn) ? pgn : throw new InvalidOperationException($"PGN {Id.LookupPGN} is not in the database");

    private string FieldText(PgnDefinition pgn, int index)
    {
        var field = pgn.Fields[index];
        var start = pgn.BitOffsets[index];
        switch (field.Kind)
        {
            case FieldKind.Text:
                var text = Data.Span.Slice(start / 8, field.Bits / 8).TrimEnd([(byte)0, (byte)0xFF, (byte)' ', (byte)'@']);
                return Encoding.ASCII.GetString(text);
            case FieldKind.Lookup:
                var code = GetBits(start, field.Bits);
                return field.Lookup!.TryGetValue(code, out var name) ? name : code.ToString();
            default:
                return GetBits(start, field.Bits).ToString();
        }
    }
}
