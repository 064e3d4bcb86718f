using FirmwareRepository.ConfigForm;
using System.Linq;

using nHubLib;
using nHubLib.Firmware;
using nHubLib.Utilities;
#if WINDOWS
using nHubLibUI.Firmware;
#endif
using System.Windows;

namespace FirmwareRepository;

/// <summary>
/// Catalogue of the AIS gateway firmware variants. Each entry carries its images, notes and a
/// builder for the default configuration applied to a card running that firmware.
/// </summary>
#if WINDOWS
public class AISFirmwareLibrary : IFirmwareLibrary, IFirmwareUISource
#else
public class AISFirmwareLibrary : IFirmwareLibrary
#endif
{
	private readonly List<FirmwareEntry> _firmware = new();

	public AISFirmwareLibrary()
	{
		Add(new FirmwareEntry()
		{
			Tag = "AISGATE1",
			Name = "AIS Gateway Card 1",
			ImageB = LoadResource("nHub_AISGate1"),
			ImageC = LoadResource("nHubC_AISGate1"),
			Notes = "",
			HasApplicationWindow = false,
			DefaultConfigBuilder = _ => BuildDefaultConfig12(1)
		});

		Add(new FirmwareEntry()
		{
			Tag = "AISGATE2",
			Name = "AIS Gateway Card 2",
			ImageB = LoadResource("nHub_AISGate2"),
			ImageC = LoadResource("nHubC_AISGate2"),
			Notes = "",
			HasApplicationWindow = true,
			DefaultConfigBuilder = _ => BuildDefaultConfig12(2)
		});

		// Cards 3 and 4 ship no ImageB, so only the ImageC build can be loaded onto them.
		Add(new FirmwareEntry()
		{
			Tag = "AISGATE3",
			Name = "AIS Gateway 2.6 (Police)",
			ImageB = [],
			ImageC = LoadResource("nHubC_AISGate3"),
			Notes =
				"AIS on IN1 @ 38400\n" +
				"GPS on IN2 @ 4800\n\n" +
				"Generates synthetic VDO based on gps info and configured MMSI\n" +
				"Generates PAMBDI sentence to include 3xDigIn state and location\n" +
				"Location & VDO transmission suppressed when IN1 = On\n\n" +
				"UDP or TCP client talks to Endpoint via VPN over RUTX Router\n" +
				"Ping tester drives comms LED if TCP Client is not used",
			HasApplicationWindow = true,
			DefaultConfigBuilder = _ => BuildDefaultConfig34(3)
		});

		Add(new FirmwareEntry()
		{
			Tag = "AISGATE4",
			Name = "MDUSA 2.7 (P2000)",
			ImageB = [],
			ImageC = LoadResource("nHubC_AISGate4"),
			Notes =
				"AIS on IN1 @ 38400\n\n" +
				"Passes VDM and VDO through from IN1\n" +
				"Generates PAMBDI sentence to include 3xDigIn state and location\n" +
				"Location & VDO transmission suppressed when IN1 = On\n\n" +
				"UDP or TCP client talks to Endpoint via VPN over RUTX Router\n" +
				"Ping tester drives comms LED if TCP Client is not used",
			HasApplicationWindow = true,
			DefaultConfigBuilder = _ => BuildDefaultConfig34(4)
		});

		// Card 5 fills ImageM rather than ImageC, and its builder receives the tag itself instead
		// of a card number.
		Add(new FirmwareEntry()
		{
			Tag = "AISGATE5",
			Name = "MDUSA 2.8 (Iridium Remote)",
			ImageB = [],
			ImageM = LoadResource("nHubC_AISGate5"),
			Notes = "Incorporates NFC configuration",
			HasApplicationWindow = true,
			DefaultConfigBuilder = BuildDefaultMD28Config
		});

		Add(new FirmwareEntry()
		{
			Tag = "AISGATE6",
			Name = "MDUSA 2.8 (Iridium Gateway)",
			ImageB = [],
			ImageC = LoadResource("nHubC_AISGate6"),
			Notes = "Not deployed",
			HasApplicationWindow = true,
			DefaultConfigBuilder = BuildDefaultMD28GatewayConfig
		});
	}

	/// <summary>
	/// With no UDP listening port and an empty Ethernet output mask, traffic only moves between the
	/// two mini ports at 19200 baud.
	/// </summary>
	private SystemConfiguration BuildDefaultMD28Config(string tag) => new SystemConfiguration
	{
		ApplicationTag = tag,
		MiniIn = { Label = "FROM SAT", BaudRate = 19200 },
		MiniOut = { Label = "TO SAT", BaudRate = 19200 },
		Ethernet =
		{
			OutputMask = 0,
			UdpListeningPort = 0,
			IpAddress = PortUtilities.IP2Uint("192.168.20.5")
		}
	};

	private SystemConfiguration BuildDefaultMD28GatewayConfig(string tag) => new SystemConfiguration
	{
		ApplicationTag = tag,
		Ethernet =
		{
			IpAddress = PortUtilities.IP2Uint("192.168.20.6"),
			NetworkMask = PortUtilities.IP2Uint("255.255.255.0"),
			Gateway = PortUtilities.IP2Uint("192.168.20.100"),
			TcpListeningPort = 1555,
			OutputMask = PortUtilities.CreateOutputMask(PortIndex.Out1)
		},
		Input1 =
		{
			OutputMask = 0,
		},
		Input2 =
		{
			OutputMask =0
		},
		Input3 =
		{
			OutputMask = 0
		},
		Input4 =
		{
			OutputMask = 0
		},
		Input5 =
		{
			OutputMask = 0
		},
		Input6 =
		{
			OutputMask = 0
		}
	};
	
	private byte[] LoadResource(string filename) => FirmwareTools.LoadResource(filename);

	private SystemConfiguration BuildDefaultConfig12(int cardNumber) => new SystemConfiguration
	{
		ApplicationTag = $"AISGATE{cardNumber}",
		Input1 =
		{
			BaudRate = 38400,
			Label = "AIS IN",
			OutputMask = PortUtilities.CreateOutputMask(PortIndex.In6) | PortUtilities.CreateOutputMask(PortIndex.Out1)
		},
		Input2 =
		{
			OutputMask =0
		},
		Input3 =
		{
			OutputMask = 0
		},
		Input4 =
		{
			OutputMask = 0
		},
		Input5 =
		{
			OutputMask = 0
		},
		Input6 =
		{
			OutputMask = 0
		},
		Ethernet =
		{
			OutputMask = 0,
			UdpListeningPort = 0,
			IpAddress = PortUtilities.IP2Uint($"192.168.20.{cardNumber}"),
			TcpClientIpAddress = PortUtilities.IP2Uint("192.168.20.100"),
			TcpClientPort = cardNumber == 1 ? 22 : 23
		},
		Output1 =
		{
			BaudRate = 38400,
			Label = "AIS OUT"
		}
	};

	/// <summary>
	/// Same layout as the card 1 and 2 defaults, with GPS added on Input2 at 4800 baud. Card
	/// numbers 3 and 4 both take TCP client port 23.
	/// </summary>
	private SystemConfiguration BuildDefaultConfig34(int cardNumber) => new SystemConfiguration
	{
		ApplicationTag = $"AISGATE{cardNumber}",
		Input1 =
		{
			BaudRate = 38400,
			Label = "AIS IN",
			OutputMask = PortUtilities.CreateOutputMask(PortIndex.In6) | PortUtilities.CreateOutputMask(PortIndex.Out1)
		},
		Input2 =
		{
			BaudRate = 4800,
			Label = "GPS IN",
			OutputMask = 0
		},
		Input3 =
		{
			OutputMask = 0
		},
		Input4 =
		{
			OutputMask = 0
		},
		Input5 =
		{
			OutputMask = 0
		},
		Input6 =
		{
			OutputMask = 0
		},
		Ethernet =
		{
			OutputMask = 0,
			UdpListeningPort = 0,
			IpAddress = PortUtilities.IP2Uint($"192.168.20.{cardNumber}"),
			TcpClientIpAddress = PortUtilities.IP2Uint("192.168.20.100"),
			TcpClientPort = cardNumber == 1 ? 22 : 23
		},
		Output1 =
		{
			BaudRate = 38400,
			Label = "AIS OUT"
		}
	};

	public IEnumerable<FirmwareEntry> Entries => _firmware;

	private void Add(FirmwareEntry entry) => _firmware.Add(entry);

	//
	// Special case firmware elements
	//
	public FirmwareEntry Bootloader()
	{
		// The bootloader uses one coloured image for both the C and M slots, so the file is loaded
		// only once.
		var coloured = LoadResource("UsbBootloaderC");
		
		return new FirmwareEntry()
		{
			Tag = "BOOTLOADER",
			Name = "Bootloader",
			ImageB = LoadResource("UsbBootloader"),
			ImageC = coloured,
			ImageM = coloured,
			Notes = ""
		};
	}
	
	public FirmwareEntry? DisplayFirmware() => null;

	public IEditorCapabilities GetCapabilities() => new HubViewCapabilities();

#if WINDOWS
	/// <summary>
	/// Returns null for any tag without an application window, which covers AISGATE1 and unknown
	/// tags. Tags 2 to 5 share the MMSI form, and AISGATE6 opens the key form on its own.
	/// </summary>
	public Window? CreateApplicationWindow(IContext context, Window owner)
	{
		switch (context.ApplicationTag)
		{
			case "AISGATE2":
			case "AISGATE3":
			case "AISGATE4":
			case "AISGATE5":
				var form = new AisCard2Form(context) { Owner = owner };
				// Fields are loaded here, after Owner is set, because LoadConfig reads the
				// context's tag to decide which panels to show.
				form.LoadConfig(context.Configuration);
				return form;

			case "AISGATE6":
			{
				return new CryptoKeyForm(context) { Owner = owner };
			}
		}
		
		return null;
	}
#endif
}

/// <summary>
/// Product options for the configuration tool, with all optional features turned off and firmware
/// updates restricted.
/// </summary>
public class HubViewCapabilities : IEditorCapabilities
{
	public string ProductName => "HubView";
	
	public string Copyright => "Copyright © Sydevo Ltd 2025";
	
	public bool AllowWebUpdate => false;
	
	public bool AllowNmeaPortConfiguration => false;
	
	public bool ShowSelfTestPage => false;
	
	public bool AllowDocumentationSave => false;
	
	public bool AllowBootloaderUpdate => false;
	
	public bool AllowNDisplayUpdate => false;
	
	public bool RestrictedFirmwareUpdates => true;
	
	public bool AllowNetworkConnection => false;
}
