// Stand-in for the Industrial2K library (no registry serves it), written from nHubLib's callers.
namespace Industrial2K;

/// <summary>
/// Turns CAN frames into NMEA 2000 messages. Single-frame PGNs come out at once; fast-packet PGNs
/// are assembled per source and PGN: each frame's first byte holds a 3-bit sequence number over a
/// 5-bit frame counter, and frame 0 then holds the total length and 6 data bytes, later frames 7.
/// </summary>
public class CanToN2KConverter
{
    /// <summary>The fast-packet PGNs that nHubLib sends or reads.</summary>
    private static readonly HashSet<uint> FastPacketPgns = [126208, 126996, 127489];

    private readonly Dictionary<(byte Source, uint Pgn), Assembly> _assemblies = [];

    private sealed class Assembly(int sequence, int length)
    {
        public readonly int Sequence = sequence;
        public readonly byte[] Data = new byte[length];
        public int Received;
        public int Frames;
    }

    /// <summary>
    /// Returns the finished message, or null while a fast-packet message is incomplete. A frame out
    /// of order (wrong sequence or counter) drops the partial message.
    /// </summary>
    public NMEA2000Message? ProcessNextFrame(CanFrame frame)
    {
        var id = new NMEA2000Id(frame.CanId);
        if (!FastPacketPgns.Contains(id.LookupPGN))
            return new NMEA2000Message(id, frame.Data, 1);

        var key = (id.Source, id.PGN);
        var sequence = frame.Data[0] >> 5;
        var counter = frame.Data[0] & 0x1F;
        Assembly assembly;
        ReadOnlySpan<byte> chunk;
        if (counter == 0)
        {
            assembly = new Assembly(sequence, frame.Data[1]);
            _assemblies[key] = assembly;
            chunk = frame.Data.AsSpan(2);
        }
        else if (_assemblies.TryGetValue(key, out assembly!) && assembly.Sequence == sequence && assembly.Frames == counter)
        {
            chunk = frame.Data.AsSpan(1);
        }
        else
        {
            _assemblies.Remove(key);
            return null;
        }

        var count = Math.Min(chunk.Length, assembly.Data.Length - assembly.Received);
        chunk[..count].CopyTo(assembly.Data.AsSpan(assembly.Received));
        assembly.Received += count;
        assembly.Frames++;
        if (assembly.Received < assembly.Data.Length)
            return null;

        _assemblies.Remove(key);
        return new NMEA2000Message(id, assembly.Data, assembly.Frames);
    }
}
