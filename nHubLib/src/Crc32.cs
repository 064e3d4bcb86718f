/*
 * Computes a running table-driven CRC-32 over byte arrays, spans, ints and UTF-8 strings. A static
 * constructor fills one shared 256-entry table, and each instance keeps its own register. Every
 * AppendToChecksum call extends the same checksum and returns the value so far, which equals
 * Value, so a separate checksum needs a new instance.
 */
using System.Text;

namespace nHubLib;

public class Crc32
{
    private static readonly uint[] _table;
    /// <summary>
    /// The register starts with all bits set and is inverted on every read, so an instance that has
    /// seen no input reports 0.
    /// </summary>
    private uint _crc = 0xffffffff;

    public uint Value => ~_crc;

    public static void DumpTable()
    {
        var line = new StringBuilder();
        for (var i = 0; i < _table.Length; i++)
        {
            line.AppendFormat("0x{0:X8},", _table[i]);
            if (i % 4 == 3)
            {
                line.AppendLine();
            }
        }
        Console.WriteLine(line.ToString());
    }

    public uint AppendToChecksum(byte[] bytes, int offset, int length)
    {
        for (var i = 0; i < length; i++)
        {
            // The low byte of the register XOR the input byte picks a table entry, which is XORed
            // into the register shifted right by one byte.
            byte index = (byte)((_crc & 0xff) ^ bytes[i + offset]);
            _crc = (_crc >> 8) ^ _table[index];
        }
        return ~_crc;
    }

    public uint AppendToChecksum(ReadOnlySpan<byte> bytes)
    {
        foreach (var singleByte in bytes)
        {
            byte index = (byte)((_crc & 0xff) ^ singleByte);
            _crc = (_crc >> 8) ^ _table[index];
        }
        return ~_crc;
    }

    public uint AppendToChecksum(int value)
    {
        // The four bytes come in the machine's native byte order, so the same int can give
        // different checksums on machines of different endianness.
        var bytes = BitConverter.GetBytes(value);
        return AppendToChecksum(bytes, 0, 4);
    }

    public uint AppendToChecksum(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        return AppendToChecksum(bytes, 0, bytes.Length);
    }

    static Crc32()
    {
        _table = new uint[256];
        for (uint i = 0; i < _table.Length; i++)
        {
            uint entry = i;
            // Each byte value is shifted right eight times, XORing in the constant whenever the
            // bit shifted out is 1, so entry i holds the effect of one whole byte on the register.
            for (int j = 8; j > 0; j--)
            {
                if ((entry & 1) == 1)
                {
                    entry = (entry >> 1) ^ 0xEDB88320;
                }
                else
                {
                    entry >>= 1;
                }
            }
            _table[i] = entry;
        }
    }
}
