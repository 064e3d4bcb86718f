using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using nHubLib.DeviceComms;

namespace nHubLib.Firmware;

internal static class FlashFirmwareHeader {
    
    public static byte[] BuildHeader(ProductType productType, string applicationTag, byte[] firmware)
    {
        // 512 byte header used by the device firmware loader to verify the firmware image
        const int headerSize = 512;
        
        // Unwritten bytes stay zero, which also pads the tag. Bytes 64 to 511 are always zero.
        byte[] data = new byte[headerSize];

        // First 4 bytes is the product type for which this image is intended
        BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(), (uint)productType);

        // Next 4 bytes is the size of the firmware image to follow
        BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(4), (uint)firmware.Length);
   
        // Next 24 bytes are the application tag string
        Encoding.ASCII.GetBytes(applicationTag.AsSpan(), data.AsSpan(8));

        // The hash of the firmware (32 bytes)
        SHA256.HashData(firmware, data.AsSpan(32));
        
        return data;
    }

}
