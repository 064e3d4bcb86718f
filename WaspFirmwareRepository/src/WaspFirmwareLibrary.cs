/*
 * Builds a fixed catalogue of firmware images for one family of boards, and for most boards
 * supplies functions that build a default SystemConfiguration. The constructor fills a private
 * list in a fixed order through Add. Each entry pairs a tag and display name with an image read by
 * LoadResource, plus either one default builder, a named list of builders, or none. Each builder
 * copies the tag it is given into ApplicationTag and returns a new configuration whose Ethernet
 * settings give the board its own address, UDP port and, in most cases, multicast group.
 * GetCapabilities returns a separate object that turns editor features on or off for this product.
 */
using System.Collections.Generic;
using nHubLib;
using nHubLib.Firmware;
using nHubLib.Utilities;
using static nHubLib.PortUtilities;

namespace FirmwareRepository
{
    /// <summary>
    /// Catalogue of images and default configurations, exposed through Entries, Bootloader,
    /// DisplayFirmware and GetCapabilities.
    /// </summary>
    public class WaspFirmwareLibrary : IFirmwareLibrary
    {
        /// <summary>
        /// Filled only by the constructor through Add. Entries returns this list itself, so callers
        /// see entries in the order they were added.
        /// </summary>
        private readonly List<FirmwareEntry> _firmware = new List<FirmwareEntry>();

        public WaspFirmwareLibrary()
        {
			Add
				(
					new FirmwareEntry
						{
							Tag = "CARAMEL",
							Name = "Machinery Board",
							ImageM = LoadResource("nHubC_Caramel"),
							DefaultConfigBuilder = BuildCaramelConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "CARAPACE",
							Name = "Power Board",
							ImageM = LoadResource("nHubC_Carapace"),
							DefaultConfigBuilder = BuildCarapaceConfig,
							Notes = "",
						}
				);

			// CARAFE sets no builder, so this library gives it no default configuration.
			Add
				(
					new FirmwareEntry
						{
							Tag = "CARAFE",
							Name = "RF Receiver Board",
							ImageM = LoadResource("nHubC_Carafe"),
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "CARAZAP",
							Name = "BetaMarine Electric Drive",
							ImageM = LoadResource("nHubC_Carazap"),
							DefaultConfigBuilder = BuildCaramelConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "CARVERY",
							Name = "Wasp MCU Stern Drive",
							ImageM = LoadResource("nHubC_Carvery"),
							DefaultConfigBuilder = BuildCaramelConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "CARHORN",
							Name = "Hornet MCU",
							ImageM = LoadResource("nHubC_Carhorn"),
							DefaultConfigBuilder = BuildCaramelConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "NELSCAN",
							Name = "Radar Server",
							ImageM = LoadResource("nHubC_Nelscan"),
							DefaultConfigBuilder = BuildNelscanConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "POWERHUB",
							Name = "PowerHub",
							ImageM = LoadResource("nHubC_PowerHub"),
							ConfigBuilders = new []
								{
									new ConfigBuilder("Standard Power Hub", BuildPowerHubConfig),
									new ConfigBuilder("Hotel Platform Ballast, Pumps, Etc)", BuildHotelPowerHubConfig),
								},
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "KARTIKEYA",
							Name = "Vahana / Hamilton",
							ImageM = LoadResource("nHubC_Kartikeya"),
							DefaultConfigBuilder = BuildCaramelConfig,
							Notes = "",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "CARSEAT",
							Name = "Kartikeya Power Hubs 1-3",
							ImageM = LoadResource("nHubC_CarSeat"),
							DefaultConfigBuilder = BuildCarSeatPowerHubConfig,
							Notes = "These infer their function from their IP address (x.x.x.11,12,13), so set carefully!",
						}
				);

			Add
				(
					new FirmwareEntry
						{
							Tag = "DEEPSEA",
							Name = "Kartikeya GenSet",
							ImageM = LoadResource("nHubC_DeepSea"),
							DefaultConfigBuilder = BuildGenSetConfig,
							Notes = "",
						}
				);
        }

		private SystemConfiguration BuildCarapaceConfig(string tag) => new SystemConfiguration
			{
				ApplicationTag = tag,
				Gnss =
					{
						BaudRate = 115200,
						Label = "FROM GNSS",
						OutputMask = CreateOutputMask(PortIndex.MiniUart01Tx),
					},
				MiniUart01 =
					{
						BaudRate = 38400,
						Label = "SM300",
						OutputMask = 0,
					},
				MiniUart23 =
					{
						BaudRate = 38400,
						Label = "AIS",
						OutputMask = CreateOutputMask(PortIndex.In3),
					},
				MiniUart45 =
					{
						BaudRate = 9600,
						Label = "CRPA",
					},
               Input1 = { OutputMask = 0 },
               Input2 = { OutputMask = 0 },
               Input3 = { OutputMask = 0 },
               Input4 = { OutputMask = 0 },
               Input5 = { OutputMask = 0 },
               Input6 = { OutputMask = 0 },
               Ethernet = { OutputMask = 0, UdpListeningPort = 10119, UdpRemoteIpAddress = IP2Uint("239.192.87.9"), IpAddress = IP2Uint("172.16.0.9"), NetworkMask = IP2Uint("255.255.255.224"), Gateway = IP2Uint("172.16.0.30"), PingTargetIpAddress = IP2Uint("8.8.4.4") },
          };

		/// <summary>
		/// Same kind of result as the other builders, but assigned property by property instead of
		/// through an initializer.
		/// </summary>
		private SystemConfiguration BuildCaramelConfig(string tag)
		{
			var config = new SystemConfiguration() {ApplicationTag = tag};
			// Input1 runs at 4800. Input2 and Output2 form a GNSS receive and transmit pair, both
			// at 115200.
			config.Input1.BaudRate = 4800;
			config.Input2.BaudRate = 115200;
			config.Input2.Label = "FROM GNSS";
			config.Output2.BaudRate = 115200;
			config.Output2.Label = "TO GNSS";
			// A mask of 0 stops each input forwarding to any port, replacing whatever routing the
			// constructor set up.
			config.Input1.OutputMask = 0;
			config.Input2.OutputMask = 0;
			config.Input3.OutputMask = 0;
			config.Input4.OutputMask = 0;
			config.Input5.OutputMask = 0;
			config.Input6.OutputMask = 0;
			config.Ethernet.OutputMask = 0;
			// Port 10118 and group .8 match the address's last octet .8, the same numbering the
			// Carapace (.9) and Nelscan (.10) builders use.
			config.Ethernet.UdpListeningPort = 10118;
			config.Ethernet.UdpRemoteIpAddress = IP2Uint("239.192.87.8");
			config.Ethernet.IpAddress = IP2Uint("172.16.0.8");
			config.Ethernet.NetworkMask = IP2Uint("255.255.255.224");
			config.Ethernet.Gateway = IP2Uint("172.16.0.30");
			return config;
		}

		private SystemConfiguration BuildNelscanConfig(string tag) => new SystemConfiguration()
			{
				ApplicationTag = tag,
				Input1 = { OutputMask = 0 },
				Input2 = { OutputMask = 0 },
				Input3 = { OutputMask = 0 },
				Input4 = { OutputMask = 0 },
				Input5 = { OutputMask = 0 },
				Input6 = { OutputMask = 0 },
				Ethernet =
					{
						OutputMask = 0,
						UdpListeningPort = 10120,
						UdpRemoteIpAddress = IP2Uint("239.192.87.10"),
						IpAddress = IP2Uint("172.16.0.10"),
						NetworkMask = IP2Uint("255.255.255.224"),
						Gateway = IP2Uint("172.16.0.30"),
					},
			};

		/// <summary>
		/// Address and group end in .11, and the port is 10111.
		/// </summary>
		private SystemConfiguration BuildPowerHubConfig(string tag) => new SystemConfiguration
			{
				ApplicationTag = tag,
				Input1 = { OutputMask = 0 },
				Input2 = { OutputMask = 0 },
				Input3 = { OutputMask = 0 },
				Input4 = { OutputMask = 0 },
				Input5 = { OutputMask = 0 },
				Input6 = { OutputMask = 0 },
				Ethernet =
					{
						OutputMask = 0,
						UdpListeningPort = 10111,
						UdpRemoteIpAddress = IP2Uint("239.192.87.11"),
						IpAddress = IP2Uint("172.16.0.11"),
						NetworkMask = IP2Uint("255.255.255.224"),
						Gateway = IP2Uint("172.16.0.30")
					}
			};

		private SystemConfiguration BuildHotelPowerHubConfig(string tag) => new SystemConfiguration
			{
				ApplicationTag = tag,
				Input1 = { OutputMask = 0 },
				Input2 = { OutputMask = 0 },
				Input3 = { OutputMask = 0 },
				Input4 = { OutputMask = 0 },
				Input5 = { OutputMask = 0 },
				Input6 = { OutputMask = 0 },
				Ethernet =
					{
						OutputMask = 0,
						UdpListeningPort = 10111,
						UdpRemoteIpAddress = IP2Uint("239.192.87.11"),
						IpAddress = IP2Uint("172.17.0.11"),
						NetworkMask = IP2Uint("255.255.255.224"),
						Gateway = IP2Uint("172.17.0.30")
					},
				PowerOut1 = { Label = "FLIR", CurrentLimitTenths = 200, DefaultOn = true, },
				PowerOut2 = { Label = "BAL-EMPT", CurrentLimitTenths = 200, DefaultOn = false, },
				PowerOut3 = { Label = "BAL-FILL", CurrentLimitTenths = 200, DefaultOn = false, },
				PowerOut4 = { Label = "NORD-CHILL", CurrentLimitTenths = 200, DefaultOn = false, },
				PowerOut5 = { Label = "NORD-RAD", CurrentLimitTenths = 200, DefaultOn = false, },
				PowerOut6 = { Label = "SPARE", CurrentLimitTenths = 200, DefaultOn = false, },
			};

		/// <summary>
		/// Ethernet matches the hotel power hub exactly, but no power outputs are labelled.
		/// </summary>
		private SystemConfiguration BuildCarSeatPowerHubConfig(string tag) => new SystemConfiguration
			{
				ApplicationTag = tag,
				Input1 = { OutputMask = 0 },
				Input2 = { OutputMask = 0 },
				Input3 = { OutputMask = 0 },
				Input4 = { OutputMask = 0 },
				Input5 = { OutputMask = 0 },
				Input6 = { OutputMask = 0 },
				Ethernet =
					{
						OutputMask = 0,
						UdpListeningPort = 10111,
						UdpRemoteIpAddress = IP2Uint("239.192.87.11"),
						IpAddress = IP2Uint("172.17.0.11"),
						NetworkMask = IP2Uint("255.255.255.224"),
						Gateway = IP2Uint("172.17.0.30")
					},
			};

		private SystemConfiguration BuildGenSetConfig(string tag) => new SystemConfiguration
			{
				ApplicationTag = tag,
				Input1 = { OutputMask = 0 },
				Input2 = { OutputMask = 0 },
				Input3 = { OutputMask = 0 },
				Input4 = { OutputMask = 0 },
				Input5 = { OutputMask = 0 },
				Input6 = { OutputMask = 0 },
				Ethernet =
					{
						OutputMask = 0,
						UdpListeningPort = 10124,
						IpAddress = IP2Uint("172.18.0.14"),
						NetworkMask = IP2Uint("255.255.255.224"),
						Gateway = IP2Uint("172.18.0.30")
					},
			};

		/// <summary>
		/// Reads the image by its short resource name through FirmwareTools.
		/// </summary>
		private byte[] LoadResource(string shortName) => FirmwareTools.LoadResource(shortName);

		/// <summary>
		/// Returns the list filled in the constructor, in registration order.
		/// </summary>
		public IEnumerable<FirmwareEntry> Entries => _firmware;

        /// <summary>
        /// Builds a new entry and reloads the image on every call. It is never passed to Add, so
        /// Entries does not include it.
        /// </summary>
        public FirmwareEntry Bootloader() => new FirmwareEntry
            {
                Tag = "BOOTLOADER",
                Name = "Bootloader",
                ImageM = LoadResource("UsbBootloaderC"),
                Notes = "",
            };

        public FirmwareEntry DisplayFirmware() => null;     // No display firmware for this system

        /// <summary>
        /// Appends with no check for a duplicate tag, so the order of Add calls is the order of the
        /// list.
        /// </summary>
        private void Add(FirmwareEntry entry)
        {
            _firmware.Add(entry);
        }

        /// <summary>
        /// Returns a new capabilities object on each call.
        /// </summary>
        public IEditorCapabilities GetCapabilities()
        {
	        return new WaspSetCapabilities();
        }
    }

    /// <summary>
    /// Fixed flags and labels the editor reads to decide which features to offer for this product.
    /// </summary>
    public class WaspSetCapabilities : IEditorCapabilities
    {
		public string ProductName => "WaspSet";

		public string Copyright => "Copyright 2025";

		public bool AllowWebUpdate => false;		// No internet connection to Wasp (for now)

		/// <summary>
		/// NMEA port configuration and the self-test page are both turned off for this product.
		/// </summary>
		public bool AllowNmeaPortConfiguration => false;

		public bool ShowSelfTestPage => false;

		public bool AllowDocumentationSave => false;        // No Word interface on this system

		public bool AllowBootloaderUpdate => false;     // Not allowed to ZAP people's stuff

		/// <summary>
		/// Turned off, consistent with DisplayFirmware returning null.
		/// </summary>
		public bool AllowNDisplayUpdate => false; 

        /// <summary>
        /// True if downloading firmware is restricted to pre-approved sources
        /// </summary>
		public bool RestrictedFirmwareUpdates => true;

        /// <summary>
        /// True if this tool has network access, else the other PC needs to handle the network stuff
        /// </summary>
        public bool AllowNetworkConnection => true;


	}
}
