/*
 * Describes one discovered hub and how to reach it, built from one of four sources: nothing (an
 * empty, unconnected placeholder), a UDP status reply with its IP address, an NFC tag's product
 * info, or a USB drive letter with tokens from an info line. Which of DriveLetter, IpAddress and
 * NfcProductInfo is set tells ConnectionManager which link kind to open, and IsConnected holds
 * only for application or bootloader entries.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using nHubLib.NFC;

namespace nHubLib.DeviceComms
{
    public class DeviceInformation
    {
        public DeviceInformation()
        {
            ApplicationTag = "";
            IsApplication = false;
            IsBootloader = false;
            IsRamBootloader = false;
            ProductType = ProductType.Unknown;
            BuildNumber = 0;
        }

        /// <summary>
        /// Network entries are taken as running application firmware, never a bootloader.
        /// </summary>
        public DeviceInformation(IPAddress address, string reachability, SystemInfo status)
        {
            IpAddress = address;
            ApplicationTag = status.ApplicationTag;
            IsApplication = true;
            IsBootloader = false;
            IsRamBootloader = false;
            ProductType = status.ProductType;
            BuildNumber = status.FirmwareVersion;
            Reachability = reachability;
        }

        public DeviceInformation(NfcProductInfo nfcProductInfo)
        {
            ApplicationTag = nfcProductInfo.ApplicationTag;
            IsApplication = true;
            IsBootloader = false;
            IsRamBootloader = false;
            // NFC entries are always reported as nHubMini.
            ProductType = ProductType.nHubMini;
            NfcProductInfo = nfcProductInfo;
        }

        public DeviceInformation(char driveLetter, string[] infoLineTokens)
        {
            DriveLetter = driveLetter;
            var typeToken = infoLineTokens[0];
            // The first token gives the image type: an NHUB or PRODUCT prefix means application,
            // BOOTLOADER means bootloader, anything else neither.
            IsApplication = typeToken.StartsWith("NHUB") || typeToken.StartsWith("PRODUCT");
            IsBootloader = typeToken.StartsWith("BOOTLOADER");
            if (IsApplication)
            {
                ApplicationTag = infoLineTokens[1];
            }
            else if (infoLineTokens.Length > 1)
            {
                // Non-application tags get a BOOT prefix, e.g. tokens BOOTLOADER RAM 12 give tag
                // "BOOT RAM".
                ApplicationTag = "BOOT " + infoLineTokens[1];
            }
            else
            {
                // With a single token it serves as the tag and, below, as the build number, so
                // int.Parse then needs it to be numeric.
                ApplicationTag = typeToken;
            }

            // The type token's last letter picks the product: C gives nHubC, M gives nHubMini, any
            // other ending nHubB.
            if (typeToken.EndsWith('C'))
            {
                ProductType = ProductType.nHubC;
            }
            else if (typeToken.EndsWith('M'))
            {
                ProductType = ProductType.nHubMini;
            }
            else
            {
                ProductType = ProductType.nHubB;
            }

            // A bootloader counts as RAM-resident when its tag is RAM, e.g. tokens BOOTLOADER RAM
            // 7.
            IsRamBootloader = IsBootloader && (ApplicationTag == "RAM" || ApplicationTag == "BOOT RAM");
            // The last token is always parsed as the build number; non-numeric text throws
            // FormatException.
            BuildNumber = int.Parse(infoLineTokens.Last());
        }

        public bool IsNfc => NfcProductInfo != null;
        public char? DriveLetter { get; }
        public IPAddress IpAddress { get; }
        public string ApplicationTag { get; }
        public bool IsApplication { get; }
        public bool IsBootloader { get; }
        public bool IsRamBootloader { get; }
        public ProductType ProductType { get; }
        public int BuildNumber { get; }
        public NfcProductInfo NfcProductInfo { get; }
        public string Reachability { get; set; }

        public bool IsConnected => IsApplication || IsBootloader;

        [MemberNotNullWhen(true, nameof(IpAddress))]
        public bool IsUdpConnection => IpAddress != null;

        /// <summary>
        /// False for non-network entries and for addresses outside every local subnet, where
        /// Reachability is null.
        /// </summary>
        public bool IsReachable => Reachability != null;

        public override string ToString()
        {
            return $"{ApplicationTag}: {IpAddress} ({Reachability ?? "Not reachable at this address"})";
        }
    }
}
