using System.Buffers.Binary;
using nHubLib.DeviceComms;
using nHubLib.Utilities;

namespace nHubLib.Firmware
{
    /// <summary>
    /// Holds one firmware image per product type, keyed by variant. Setting the same image property
    /// twice in one initializer throws, because each setter adds to the dictionary.
    /// </summary>
    public class FirmwareEntry {
        public string Tag { get; init; }
        public string Name { get; init; }
        public virtual bool IsValid => true;
        /// <summary>
        /// Each init setter builds a FirmwareImage at once, so the build number is scanned for
        /// while the object is being initialised.
        /// </summary>
        public byte[] ImageB { init => _images.Add(ProductType.nHubB, new FirmwareImage(value)); }
        public byte[] ImageC { init => _images.Add(ProductType.nHubC, new FirmwareImage(value)); }
        public byte[] ImageM { init => _images.Add(ProductType.nHubMini, new FirmwareImage(value)); }
        public string? Notes { get; init; }
        public bool HasApplicationWindow { get; init; }

        public Func<string, SystemConfiguration> DefaultConfigBuilder { private get; init; } = 
            tag => new SystemConfiguration {ApplicationTag = tag };

        public ConfigBuilder[] ConfigBuilders { get; init; } = [];

        private readonly Dictionary<ProductType, FirmwareImage> _images = [];

        public SystemConfiguration BuildDefaultConfig() {
            // With no config builders the default builder is used. With exactly one it is used
            // directly. With more than one the caller has to pick, so this throws.
            return ConfigBuilders.Length switch {
                0 => DefaultConfigBuilder(Tag),
                // There is only one config builder - use it
                1 => ConfigBuilders[0].Builder(Tag),
                _ => throw new InvalidOperationException($"There are multiple default configs for app {Tag} - need to select a specific one")
            };
        }

        public bool MultipleConfigBuilders => ConfigBuilders.Length > 1;

        public IEnumerable<KeyValuePair<ProductType, int>> Versions =>
            _images.Select(kv => KeyValuePair.Create(kv.Key, kv.Value.BuildNumber));

        public override string ToString()
        {
            // When every variant shares one build number a single version is shown; otherwise each
            // product type is listed with its own number. An entry with no images falls to the
            // second branch.
            return _images.DistinctBy(kv => kv.Value.BuildNumber).Count() == 1
                ? $"{Tag}: {Name} (Ver {_images.First().Value.BuildNumber})"
                : $"{Tag}: {Name} (Ver {string.Join(",", _images.Select(kv => $"{kv.Key}: {kv.Value.BuildNumber}"))})";
        }
        
        /// <summary>
        /// MCUBoot requires firmware to start at an offset of 114688. If we are running behind
        /// MCUBoot, then we must add MCUBoot step to our firmware. However, if the firmware is
        /// not for MCUBoot, then we should not include mcuboot or it won't start once flashed
        /// </summary>
        private static byte[] AddMcuBootIfRequired(byte[] image)
        {
            // Is this application firmware running behind MCUBoot?
            const uint mcuBootOffset = 0x1C000;

            // Only images that start with this big-endian marker are built to run behind MCUBoot.
            // Any other image is returned unchanged, because adding the bootloader would stop it
            // starting. An image shorter than 4 bytes throws here.
            if (BinaryPrimitives.ReadUInt32BigEndian(image) != 0x3DB8F396)
            {
                // No, then don't add bootloader
                return image;
            }
                      
            // Yes, then prepend firmware with MCUBoot
            var appOffset = (int)mcuBootOffset;

            // The bootloader fills the front of the buffer and the application starts at 0x1C000
            // (114688). Bytes between the end of the bootloader and the application stay zero.
            byte[] combinedImage = new byte[appOffset + image.Length];

            // The resource is loaded from the calling assembly, so the result depends on which
            // assembly calls GetImage.
            var mcuBootcode = FirmwareTools.LoadResource(System.Reflection.Assembly.GetCallingAssembly(), "nHubLib.Resources", "mcuboot");

            mcuBootcode.CopyTo(combinedImage, 0);
            image.CopyTo(combinedImage, appOffset);
            
            return combinedImage;
        }

        /// <summary>
        /// Return the firmware image for the specified device
        /// </summary>
        public byte[] GetImage(ProductType productType, bool includeBootloader)
        {
            // The signature check runs before the bootloader is added, so it inspects the
            // application bytes and not MCUBoot.
            if (_images.TryGetValue(productType, out var image))
            {
                // Is this firmware signed ?
                CheckForUnsignedImage(productType, image.Image);

                // The bootloader is built independently of the application firmware.
                // When we return we selectively add the MCUBoot
                // bootloader if the build has been asked for it
                return includeBootloader ? AddMcuBootIfRequired(image.Image) : image.Image;
            }
            
            throw new ArgumentException($"Invalid product type '{productType}' for {Tag}", nameof(productType));
        }

        private void CheckForUnsignedImage(ProductType productType, byte[] image)
        {
            byte[] unsigned = new byte[256];

            // An image whose first 256 bytes are all zero counts as unsigned. Images shorter than
            // 256 bytes are not rejected.
            if (image.Length >= unsigned.Length && image.AsSpan(0, unsigned.Length).SequenceEqual(unsigned.AsSpan()))
            {
                throw new InvalidOperationException($"Application image {Tag} for device {productType} is not properly signed can cannot be installed");
            }
        }
        
        public bool SupportsProductType(ProductType productType)
        {
            // A product type that was mapped to an empty array counts as unsupported, although
            // GetImage would still return it.
            return _images.TryGetValue(productType, out var image) && image.Image.Length > 0;
        }

        public int GetBuildNumber(ProductType productType)
        {
            if (_images.TryGetValue(productType, out var image))
            {
                return image.BuildNumber;
            }
            throw new ArgumentException($"Invalid product type '{productType}' for {Tag}", nameof(productType));
        }
    }
}
