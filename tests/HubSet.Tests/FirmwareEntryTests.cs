/*
 * Checks how FirmwareEntry picks, prefixes, checks and describes the image for each product type.
 * Image builds 64-byte images filled with 0x11, with a settable first word and an optional
 * build-number marker. Each fact therefore controls exactly what GetImage, GetBuildNumber,
 * SupportsProductType and ToString find.
 */
using System.Buffers.Binary;
using System.Text;
using nHubLib.DeviceComms;
using nHubLib.Firmware;
using Xunit;

namespace HubSet.Tests;

public class FirmwareEntryTests
{
    /// <summary>An image of 64 bytes of 0x11, with the build-number marker and number at the given offset.</summary>
    private static byte[] Image(int? build = null, int markerOffset = 16, uint firstWord = 0x11111111)
    {
        var image = new byte[64];
        Array.Fill(image, (byte)0x11);
        // The first word is written big-endian; the value passed decides whether GetImage adds the
        // MCUboot prefix.
        BinaryPrimitives.WriteUInt32BigEndian(image, firstWord);
        if (build is int number)
        {
            // The marker and the build number after it are little-endian; GetBuildNumber finds
            // them only at an aligned offset, so offset 16 works and 18 does not.
            BinaryPrimitives.WriteUInt64LittleEndian(image.AsSpan(markerOffset), 0x25C2_C186_4FD9_17FD);
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(markerOffset + 8), number);
        }
        return image;
    }

    [Fact]
    public void GetImageAddsMcuBootOnlyInFrontOfAnMcuBootImage()
    {
        var plain = Image();
        var forMcuBoot = Image(firstWord: 0x3DB8F396);
        var entry = new FirmwareEntry { Tag = "T", Name = "N", ImageC = plain, ImageM = forMcuBoot };

        // Only an image starting with the MCUboot word gets a prefix; the plain nHubC image comes
        // back as the same array even when the prefix is asked for.
        Assert.Same(plain, entry.GetImage(ProductType.nHubC, true));
        Assert.Same(forMcuBoot, entry.GetImage(ProductType.nHubMini, false));

        var combined = entry.GetImage(ProductType.nHubMini, true);
        // The prefix is 0x1C000 bytes, starting with ASCII text and ending with a zero, and the
        // image follows it unchanged.
        Assert.Equal(0x1C000 + forMcuBoot.Length, combined.Length);
        Assert.StartsWith("PLACEHOLDER MCUboot", Encoding.ASCII.GetString(combined, 0, 64));
        Assert.Equal(forMcuBoot, combined[0x1C000..]);
        Assert.Equal(0, combined[0x1C000 - 1]);

        // nHubB has no image, so asking for it throws.
        Assert.Throws<ArgumentException>(() => entry.GetImage(ProductType.nHubB, false));
    }

    [Fact]
    public void AnImageWhoseFirst256BytesAreZeroIsRefused()
    {
        var entry = new FirmwareEntry { Tag = "T", Name = "N", ImageC = new byte[300], ImageB = new byte[255] };

        // 300 zero bytes are refused, while a 255-byte all-zero image is shorter than the 256
        // bytes checked and is returned.
        Assert.Throws<InvalidOperationException>(() => entry.GetImage(ProductType.nHubC, false));
        Assert.Equal(255, entry.GetImage(ProductType.nHubB, false).Length);
    }

    [Fact]
    public void BuildNumberIsTheWordAfterAnAlignedMarker()
    {
        var entry = new FirmwareEntry { Tag = "T", Name = "N", ImageB = Image(1234), ImageC = Image(), ImageM = Image(77, markerOffset: 18) };

        Assert.Equal(1234, entry.GetBuildNumber(ProductType.nHubB));
        // No marker gives 0, and so does a marker at the unaligned offset 18.
        Assert.Equal(0, entry.GetBuildNumber(ProductType.nHubC));
        Assert.Equal(0, entry.GetBuildNumber(ProductType.nHubMini));
        Assert.Throws<ArgumentException>(() => entry.GetBuildNumber(ProductType.Unknown));
    }

    [Fact]
    public void AnEmptyImageDoesNotSupportItsProductType()
    {
        var entry = new FirmwareEntry { Tag = "T", Name = "N", ImageB = [], ImageC = Image() };

        // An empty ImageB counts as unsupported, like the unset ImageM.
        Assert.False(entry.SupportsProductType(ProductType.nHubB));
        Assert.True(entry.SupportsProductType(ProductType.nHubC));
        Assert.False(entry.SupportsProductType(ProductType.nHubMini));
    }

    [Fact]
    public void ToStringShowsOneVersionOrEachProductsVersion()
    {
        // Equal builds give one version; builds 5 and 6 are listed per product.
        Assert.Equal("MUX: Buffer (Ver 5)",
            new FirmwareEntry { Tag = "MUX", Name = "Buffer", ImageB = Image(5), ImageC = Image(5) }.ToString());
        Assert.Equal("MUX: Buffer (Ver nHubB: 5,nHubC: 6)",
            new FirmwareEntry { Tag = "MUX", Name = "Buffer", ImageB = Image(5), ImageC = Image(6) }.ToString());
    }
}
