/*
 * Turns one DBC message line, such as "BO_ 100 Engine: 8 Node", into an id, a name and a byte
 * length, and returns false with a null descriptor when the line does not fit that shape.
 */
using System.Diagnostics.CodeAnalysis;


namespace nHubLib.NMEA2000;

public class DbcMessageDescriptor
{
    public string Name { get; private init; }
    public uint Id { get; private init; }
    public int LengthBytes { get; private init; }

    public static bool TryParse(string line, [NotNullWhen(true)] out DbcMessageDescriptor descriptor)
    {
        descriptor = null;
        if (string.IsNullOrEmpty(line))
            return false;

        line = line.Trim();
        if (!line.StartsWith("BO_"))
            return false;

        // Parts are split on single spaces, so the id is at index 1, the name at 2 and the length
        // at 3. Runs of spaces leave empty parts that shift these positions.
        var parts = line.Split(' ', StringSplitOptions.TrimEntries);
        if (parts.Length < 4)
            return false;

        if (!uint.TryParse(parts[1], out var id))
            return false;

        if (!int.TryParse(parts[3], out var len))
            return false;

        // The name comes from a part like "Engine:", so its trailing colon is removed.
        descriptor = new DbcMessageDescriptor { Id = id, Name = parts[2].TrimEnd(':'), LengthBytes = len };
        return true;
    }
}
