/*
 * Reads one DBC signal line with a single regular expression and copies the captured groups into a
 * descriptor. The descriptor holds the bit position and length, byte order, sign, scale, offset,
 * range and unit. A null, empty or non-matching line gives false and a null descriptor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;


namespace nHubLib.NMEA2000;

public class DbcSignalDescriptor
{
    /// <summary>
    /// The groups are, in order: name, start bit, bit length, byte order digit, sign, scale,
    /// offset, min, max and the quoted unit. The number groups accept only digits, '.', '-' and
    /// lowercase 'e', so "1E+3" does not match. The pattern also needs at least one character after
    /// the closing quote of the unit.
    /// </summary>
    private static Regex _regEx = new Regex(@"\w*SG_ ([\w\d]+) \: (\d+)\|(\d+)\@([01])([\+\-]) \(([e\-\d\.]+)\,([e\-\d\.]+)\) \[([e\-\d\.]+)\|([e\-\d\.]+)\] \""(.+)\"".+");

    public string Name { get; private init; }
    public int BitStart { get; private init; }
    public int BitLength { get; private init; }
    public bool IsLittleEndian { get; private init; }
    public bool IsSigned { get; private init; }
    public double Scale { get; private init; }
    public double Offset { get; private init; }
    public double Min { get; private init; }
    public double Max { get; private init; }
    public string Unit { get; private init; }


    public static bool TryParse(string line, [NotNullWhen(true)] out DbcSignalDescriptor descriptor)
    {
        descriptor = null;
        if (string.IsNullOrEmpty(line))
            return false;

        // The match is not anchored, so text before "SG_" is allowed. In the descriptor, a '1'
        // after '@' sets IsLittleEndian and a '-' sets IsSigned.
        var match = _regEx.Match(line);
        if (!match.Success)
            return false;

        // DBC numbers always use a dot, so they are parsed with the invariant culture.
        descriptor = new DbcSignalDescriptor
                     {
                         Name = match.Groups[1].Value,
                         BitStart = int.Parse(match.Groups[2].Value),
                         BitLength = int.Parse(match.Groups[3].Value),
                         IsLittleEndian = match.Groups[4].Value == "1",
                         IsSigned = match.Groups[5].Value == "-",
                         Scale = double.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture),
                         Offset = double.Parse(match.Groups[7].Value, CultureInfo.InvariantCulture),
                         Min = double.Parse(match.Groups[8].Value, CultureInfo.InvariantCulture),
                         Max = double.Parse(match.Groups[9].Value, CultureInfo.InvariantCulture),
                         Unit = match.Groups[10].Value
                     };
        return true;
    }
}
