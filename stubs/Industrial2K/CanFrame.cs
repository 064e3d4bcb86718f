// Stand-in for the Industrial2K library (no registry serves it), written from nHubLib's callers.
using System.Buffers.Binary;

namespace Industrial2K;

/// <summary>
/// One received CAN frame: the little-endian 29-bit id from the first 4 bytes of canId and a copy of
/// the data bytes. Each frame takes the next number of the caller's sequence counter.
/// </summary>
public class CanFrame
{
    public CanFrame(ReadOnlySpan<byte> canId, ReadOnlySpan<byte> data, ref uint sequence, DateTime timestamp)
    {
        CanId = BinaryPrimitives.ReadUInt32LittleEndian(canId) & 0x1FFFFFFF;
        Data = data.ToArray();
        Sequence = sequence++;
        Timestamp = timestamp;
    }

    internal uint CanId { get; }
    internal byte[] Data { get; }
    internal uint Sequence { get; }
    internal DateTime Timestamp { get; }
}
