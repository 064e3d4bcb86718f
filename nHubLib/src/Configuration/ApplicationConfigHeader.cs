/*
 * Builds and parses an 8-byte little-endian header: a 32-bit signature followed by a 32-bit total
 * length that counts the header plus the body.
 */
using System;
using System.Buffers.Binary;

namespace nHubLib.Configuration
{
    public class ApplicationConfigHeader
    {
        public ApplicationConfigHeader(uint signature, int configBodyLength)
        {
            Signature = signature;
            // The stored length includes the 8 header bytes, e.g. a 100-byte body gives
            // TotalLength 108, and BodyLength subtracts them back.
            TotalLength = configBodyLength + 8;
        }

        public uint Signature { get; }
        public int TotalLength { get; }
        public int BodyLength => TotalLength - 8;

        public byte[] ToBinary()
        {
            var data = new byte[8];
            BinaryPrimitives.WriteUInt32LittleEndian(data, Signature);
            BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(4), TotalLength);
            return data;
        }

        public static ApplicationConfigHeader FromBinary(ReadOnlySpan<byte> data)
        {
            if (data.Length < 8)
            {
                // Input shorter than 8 bytes gives signature 0 and TotalLength 8 instead of an
                // exception.
                return new ApplicationConfigHeader(0, 0);
            }

            var sig = BinaryPrimitives.ReadUInt32LittleEndian(data);
            var size = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(4));
            // Passing size - 8 lets the constructor restore the stored total exactly.
            return new ApplicationConfigHeader(sig, size - 8);
        }
    }
}
