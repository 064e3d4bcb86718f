// Stand-in for the Industrial2K library (no registry serves it), written from nHubLib's callers.
using System.Diagnostics.CodeAnalysis;

namespace Industrial2K;

internal enum FieldKind { Number, Lookup, Text, Reserved }

/// <summary>One field of a PGN: its width in bits; lookup fields name their codes.</summary>
internal record PgnField(string Name, int Bits, FieldKind Kind = FieldKind.Number, IReadOnlyDictionary<ulong, string>? Lookup = null);

/// <summary>A PGN's layout: Id is its name, fields follow each other bit by bit.</summary>
public class PgnDefinition
{
    internal PgnDefinition(uint pgn, string id, params PgnField[] fields)
    {
        PGN = pgn;
        Id = id;
        Fields = fields;
        BitOffsets = new int[fields.Length];
        for (var i = 1; i < fields.Length; i++)
            BitOffsets[i] = BitOffsets[i - 1] + fields[i - 1].Bits;
    }

    public string Id { get; }
    internal uint PGN { get; }
    internal PgnField[] Fields { get; }
    internal int[] BitOffsets { get; }
}

/// <summary>
/// The PGNs whose fields nHubLib reads; lookup tables hold a few codes only.
/// </summary>
public static class PgnDatabase
{
    private static readonly Dictionary<ulong, string> Manufacturers = new()
    {
        [135] = "Airmar", [229] = "Garmin", [1851] = "Raymarine",
    };

    private static readonly Dictionary<ulong, string> DeviceClasses = new()
    {
        [25] = "Inter/Intranetwork Device", [60] = "Navigation", [75] = "Sensor Communication Interface",
    };

    private static readonly Dictionary<uint, PgnDefinition> Pgns = new PgnDefinition[]
    {
        new(59904, "isoRequest", new PgnField("PGN", 24)),
        new(60928, "isoAddressClaim",
            new PgnField("Unique Number", 21),
            new PgnField("Manufacturer Code", 11, FieldKind.Lookup, Manufacturers),
            new PgnField("Device Instance Lower", 3),
            new PgnField("Device Instance Upper", 5),
            new PgnField("Device Function", 8),
            new PgnField("Spare", 1, FieldKind.Reserved),
            new PgnField("Device Class", 7, FieldKind.Lookup, DeviceClasses),
            new PgnField("System Instance", 4),
            new PgnField("Industry Group", 3),
            new PgnField("Arbitrary Address Capable", 1)),
        new(126996, "productInformation",
            new PgnField("NMEA 2000 Version", 16),
            new PgnField("Product Code", 16),
            new PgnField("Model ID", 256, FieldKind.Text),
            new PgnField("Software Version Code", 256, FieldKind.Text),
            new PgnField("Model Version", 256, FieldKind.Text),
            new PgnField("Model Serial Code", 256, FieldKind.Text),
            new PgnField("Certification Level", 8),
            new PgnField("Load Equivalency", 8)),
    }.ToDictionary(p => p.PGN);

    public static bool TryGetPgn(NMEA2000Message message, [NotNullWhen(true)] out PgnDefinition? pgn) =>
        Pgns.TryGetValue(message.Id.LookupPGN, out pgn);
}
