/*
 * Builds NMEA 2000 CAN frames as 16-byte buffers. Each buffer has the body length as a
 * little-endian int at byte 0, the 29-bit identifier at byte 4 and up to eight body bytes at byte
 * 8. Single-frame messages get their header from MakeSingleFramePacketHeader, and callers then
 * fill the body. Longer bodies are split by MakeFastPacketSequence into numbered frames that share
 * a static 3-bit sequence counter.
 */
using System.Buffers.Binary;
using System.Reflection.Metadata;


namespace nHubLib.NMEA2000.Generation;

public static class N2K
{
    /// <summary>
    /// Copies the given body directly instead of padding it; any body bytes beyond the copy stay
    /// zero.
    /// </summary>
    [Obsolete("Use MakeSingleFramePacketHeader instead")]
    private static byte[] MakeCanTxFrame(uint id, ReadOnlySpan<byte> body)
    {
        if (body.Length > 8)
            throw new ArgumentException("Can frame body must be 8 bytes or less");

        var message = new byte[16];
        BinaryPrimitives.WriteInt32LittleEndian(message, body.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(message.AsSpan(4), id);
        body.CopyTo(message.AsSpan(8));
        return message;
    }

    
    /// <summary>
    /// The destination is ORed into the low byte of the PGN. The requested PGN is written
    /// little-endian from body byte 0. The header declares three body bytes, so only the low three
    /// bytes of the PGN count.
    /// </summary>
    public static byte[] MakePgnRequest(byte source, byte destination, uint pgnToRequest)
    {
        var packet = MakeSingleFramePacketHeader(0, source, Pgn.ISORequest | destination, 3);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), pgnToRequest);
        return packet;
    }

    
    [Obsolete("Use MakeSingleFramePacketHeader instead")]
    public static byte[] MakeSingleFramePacket(byte priority, byte source, uint pgn, ReadOnlySpan<byte> body)
    {
        // Same identifier layout as MakeSingleFramePacketHeader: priority from bit 26, PGN from
        // bit 8, source in the low byte.
        var id = (uint)(priority << 26 | pgn << 8 | source);
        return MakeCanTxFrame(id, body);
    }


    public static byte[] MakeSingleFramePacketHeader(byte priority, byte source, uint pgn, int bodyLength)
    {
        // For example, priority 6, PGN 0x1F200 and source 0x23 give 0x18000000 | 0x1F20000 | 0x23
        // = 0x19F20023.
        var id = (uint)(priority << 26 | pgn << 8 | source);
        return MakeSingleFramePacketHeader(id, bodyLength);
    }
    
    public static byte[] MakeSingleFramePacketHeader(uint id, int bodyLength)
    {
        // Lengths above 8 throw, because the frame has only eight body bytes.
        if (bodyLength > 8)
            throw new ArgumentException("Can frame body must be 8 bytes or less");

        var message = new byte[16];
        BinaryPrimitives.WriteInt32LittleEndian(message, bodyLength);
        BinaryPrimitives.WriteUInt32LittleEndian(message.AsSpan(4), id);
        Array.Fill<byte>(message, 0xff, 8, 8); // Pad out the body with a known 'empty' value
        return message;
    }

    
    /// <summary>
    /// Body layout: byte 0 holds the function code. Bytes 1-3 hold the PGN; the following
    /// 0xffffffff write overwrites the PGN's fourth byte. Byte 10 holds the field count, followed
    /// by each field number and its value bytes. For example, fields with 1 and 2 value bytes give
    /// 11 + 2 + 3 = 16 bytes. A ValueByteCount above 4 overruns the 4-byte scratch and throws.
    /// </summary>
    public static IEnumerable<byte[]> MakeOneOffNmeaPgnRequest(byte source, byte destination, uint pgnToRequest,
                                                               params N2KFieldRequest[] fieldRequests)
    {
        var fieldReqArrayBytes = fieldRequests.Sum(fr => fr.ValueByteCount + 1);
        var pgnBody = new byte[11 + fieldReqArrayBytes];

        pgnBody[0] = 0; // Read
        BinaryPrimitives.WriteUInt32LittleEndian(pgnBody.AsSpan(1), pgnToRequest);
        BinaryPrimitives.WriteUInt32LittleEndian(pgnBody.AsSpan(4), 0xffffffff); // Default priority
        BinaryPrimitives.WriteUInt16LittleEndian(pgnBody.AsSpan(8), 0xffff); // Reserved
        pgnBody[10] = (byte)fieldRequests.Length;

        var offset = 11;
        var scratch = new byte[4];

        foreach (var fieldRequest in fieldRequests)
        {
            pgnBody[offset++] = fieldRequest.FieldNumber;
            BinaryPrimitives.WriteUInt32LittleEndian(scratch, fieldRequest.FieldValue);
            scratch.AsSpan(0, fieldRequest.ValueByteCount).CopyTo(pgnBody.AsSpan(offset));
            offset += fieldRequest.ValueByteCount;
        }

        return MakeFastPacketSequence(6, source, Pgn.RequestGroupFunction | destination, pgnBody);
    }


    /// <summary>
    /// Builds the same body as MakeOneOffNmeaPgnRequest, except that byte 0 is 1. It is sent the
    /// same way, as a priority-6 fast packet to the destination.
    /// </summary>
    public static IEnumerable<byte[]> MakeOneOffNmeaPgnWrite(byte source, byte destination, uint pgnToRequest,
                                                             params N2KFieldRequest[] fieldRequests)
    {
        var fieldReqArrayBytes = fieldRequests.Sum(fr => fr.ValueByteCount + 1);
        var pgnBody = new byte[11 + fieldReqArrayBytes];

        pgnBody[0] = 1; // Write
        BinaryPrimitives.WriteUInt32LittleEndian(pgnBody.AsSpan(1), pgnToRequest);
        BinaryPrimitives.WriteUInt32LittleEndian(pgnBody.AsSpan(4), 0xffffffff); // Default priority
        BinaryPrimitives.WriteUInt16LittleEndian(pgnBody.AsSpan(8), 0xffff); // Reserved
        pgnBody[10] = (byte)fieldRequests.Length;

        var offset = 11;
        var scratch = new byte[4];

        foreach (var fieldRequest in fieldRequests)
        {
            pgnBody[offset++] = fieldRequest.FieldNumber;
            BinaryPrimitives.WriteUInt32LittleEndian(scratch, fieldRequest.FieldValue);
            scratch.AsSpan(0, fieldRequest.ValueByteCount).CopyTo(pgnBody.AsSpan(offset));
            offset += fieldRequest.ValueByteCount;
        }

        return MakeFastPacketSequence(6, source, Pgn.RequestGroupFunction | destination, pgnBody);
    }


    /// <summary>
    /// Shared by every call to MakeFastPacketSequence. It stays within 0-7 and fills the top three
    /// bits of each frame's first byte.
    /// </summary>
    private static byte _fastPacketTxSequence = 0;

    /// <summary>
    /// The method is an iterator, so the counter moves and frames are built only when the result is
    /// enumerated, and again on each new enumeration. The first frame holds the total length and up
    /// to 6 bytes; later frames hold up to 7. A 26-byte body gives frames carrying 6, 7, 7 and 6
    /// bytes. Unused body bytes keep the 0xff fill, and an empty body gives no frames.
    /// </summary>
    public static IEnumerable<byte[]> MakeFastPacketSequence(byte priority, byte source, uint pgn, byte[] body)
    {
        _fastPacketTxSequence++;
        _fastPacketTxSequence %= 8;
        var id = (uint)(priority << 26 | pgn << 8 | source);
        byte frameCount = 0;
        var offset = 0;
        while (offset < body.Length)
        {
            if (offset == 0)
            {
                var fragSize = Math.Min(6, body.Length - offset);
                var packet = MakeSingleFramePacketHeader(id, 2 + fragSize);
                var packetBody = packet.AsSpan(8);

                packetBody[0] = (byte)((_fastPacketTxSequence << 5) | frameCount);
                packetBody[1] = (byte)body.Length;
                body.AsSpan(offset, fragSize).CopyTo(packetBody[2..]);
                offset += 6;
                yield return packet;
            }
            else
            {
                var fragSize = Math.Min(7, body.Length - offset);
                var packet = MakeSingleFramePacketHeader(id, 1 + fragSize);
                var packetBody = packet.AsSpan(8);

                packetBody[0] = (byte)((_fastPacketTxSequence << 5) | frameCount);
                body.AsSpan(offset, fragSize).CopyTo(packetBody[1..]);
                offset += 7;
                yield return packet;
            }

            frameCount++;
        }
    }
}
