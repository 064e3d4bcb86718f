/*
 * Wraps a firmware byte array and reads its build number once, at construction. It scans
 * 4-byte-aligned offsets for an 8-byte little-endian marker and reads the 32-bit value that
 * follows. Images without the marker report build 0.
 */
using System.Buffers.Binary;

namespace nHubLib.Firmware;

internal class FirmwareImage
{
    private readonly byte[] _image;
    
    public FirmwareImage(byte[] image)
    {
        _image = image;
        BuildNumber = FindBuildNumber(_image);
    }
    
    public int BuildNumber { get; init; }
    
    public byte[] Image => _image;
        
    private static int FindBuildNumber(byte[] image)
    {
        // Quick way to search in the resource data for the version magic number
        int markerOffset = IndexOfSubArray(image, 0x25C2_C186_4FD9_17FD);
        if (markerOffset == -1)
        {
            return 0;
        }

        // The build number starts eight bytes past the marker start and is read in the machine's
        // byte order.
        return BitConverter.ToInt32(image, markerOffset + 8);
    }

    private static int IndexOfSubArray(byte[] array, ulong signature)
    {
        // The signature is always 4 bytes aligned
        for (int inx = 0; inx < array.Length-8; inx+=4)
        {
            if (BinaryPrimitives.ReadUInt64LittleEndian(array.AsSpan(inx)) == signature)
            {
                return inx;
            }
        }
        return -1;
    }

}
