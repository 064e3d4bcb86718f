using System;
using System.Collections.Generic;
using System.Windows;
using FirmwareRepository.Applications.DeadReckon;
#if WINDOWS
using FirmwareRepository.Applications.IEC;
#endif
using nHubLib;
using nHubLib.Firmware;
using nHubLib.Utilities;
#if WINDOWS
using nHubLibUI.Firmware;
#endif

namespace FirmwareRepository
{
    /// <summary>
    /// The firmware library is a list of applications and what their binaries are.
    /// </summary>
#if WINDOWS
    public class StandardFirmwareLibrary : IFirmwareLibrary, IFirmwareUISource
#else
    public class StandardFirmwareLibrary : IFirmwareLibrary
#endif
    {
        /// <summary>
        /// Holds entries in insertion order; Entries exposes this list directly, so the order of
        /// the Add calls below is the order callers enumerate.
        /// </summary>
        private readonly List<FirmwareEntry> _firmware = [];
        
        /// <summary>
        /// Default ctor
        /// </summary>
        public StandardFirmwareLibrary()
        {
            // Each entry carries an image only for the hardware types it supports; an image left
            // unset means that application is not offered for that type.
            Add(new FirmwareEntry()
            {
                Tag   = "MUX_BUFFER",
                Name  = "Multiplexing Buffer",
                ImageB   = LoadResource("nHub_MuxBuffer"),
                ImageC   = LoadResource("nHubC_MuxBuffer"),
                ImageM = LoadResource("nHubC_MotherMux"),
                Notes = ""
            });

            Add(new()
            {
                Tag = "MINIMUX",
                Name = "Multiplexing Buffer for stand-alone nHubMini",
                ImageM = LoadResource("nHubC_MiniMux"),
                Notes = ""
            });

            Add(new FirmwareEntry()
            {
                Tag = "PROTECTOR_LOG",    // Ship motion logging app where information sentence protection needed for stbd TX
                Name = "Protector Log",
                ImageB = LoadResource("nHub_ProtectorLog"),
                Notes = "Protector VBW filtering application:\r\n" +
                        "IN1 - 4800 baud - receives VBW sentences, ignores all others\r\n" +
                        "OUT1,2,3 - 4800 baud - outputs unmodified VBW sentences from IN1\r\n" +
                        "OUT4,5,6 - 4800 baud\r\n" +
                        "         - where first field of VBW is non-blank, outputs unmodified\r\n" +
                        "         - where first field of VBW is blank, replaces all blank fields with appropriate default (0.0 or A)"
            });

            Add(new FirmwareEntry()
            {
                Tag = "BELLE_FLIR",    // Belle software
                Name = "Belle Flir",
                ImageB = LoadResource("nHub_BelleFlir"),
                Notes = "Latest software"
            });

            Add(new FirmwareEntry()
            {
                Tag = "BELLE_GPS",     // Belle software
                Name = "Belle IFF GPS Switch",
                ImageB = LoadResource("nHub_BelleGps"),
                Notes = "Configure IN1-4 to go to OUT1-4.\r\n" + 
                        "All 'Include' filters on OUT5 must be matched for RELAY2 output to activate."
            });

            Add(new FirmwareEntry() // Chess Hull management switchboard
            {
                Tag = "CHESS_BSI",
                Name = "Chess BSI",
                ImageB = LoadResource("nHub_ChessBsi"),
                Notes = ""
            });
            
            Add(new FirmwareEntry()
            {
                Tag = "CAMOLIN",
                Name = "Camolin",
                ImageB = LoadResource("nHub_Camolin"),
                Notes = ""
            });
            
            Add(new FirmwareEntry()
            {
                Tag = "DEAD_RECKON", 
                Name = "APNT Trials",
                ImageB = LoadResource("nHub_DeadReckon"),
                ImageC = LoadResource("nHubC_DeadReckon"),
                HasApplicationWindow = true,
                Notes = "IN1: Thales RS1,  IN3: Anschütz RS6,  IN6: Backup GPS\n" +
                        "OUT1: Thales GPS, OUT2: Thales VBW/HDT\n" +
                        "OUT3: Anschütz GPS, OUT4: Anschütz VBW/HDT\n" +
                        "OUT6: VDM to N2K Gateway"
            });

            Add(new()
            {
                Tag = "APNT", 
                Name = "APNT Integration",
                ImageM = LoadResource("nHubC_APNT"),
                Notes = "",
                DefaultConfigBuilder = BuildApntConfig
            });

            Add(new FirmwareEntry()
            {
                Tag = "CARAVAN",  // Project V, based on nHub08
                Name = "ProjV GiDE",
                ImageB = LoadResource("nHub_Caravan"),
                ImageC = LoadResource("nHubC_Caravan"),
                Notes = "IN1: Thales RS1,  IN6: Backup GPS\n" +
                        "OUT1: Thales GPS, OUT2: Thales VBW/HDT\n" +
                        "OUT6: VDM to N2K Gateway"
            });

            //
            // This application passes all input data through unmodified.
            // For Type C slice hardware, also emits a PAMINFO sentence on UDP output
            // periodically, indicating whether the limit N2K relay is active or not,
            // and whether the data conditions are 'good' as per variance from some limit.
            //
            Add(new FirmwareEntry()
            {
                Tag = "RPM_RELAY",
                Name = "RPM Detector",
                ImageB = [],
                ImageC = LoadResource("nHubC_RpmRelay"),
                Notes = "N2K Input, RLY1 = Active, RLY2 = Conditions Good (Live)\n" +
                        "PAMINFO on UDP Output"
            });

            Add(new FirmwareEntry()
            {
                Tag = "GPSLIMIT",
                Name = "MuxBuffer with GPS limiter for HS80/MX612",
                ImageB = LoadResource("nHub_GpsLimit")
            });
            
            Add(new()
            {
                Tag = "THREAD",
                Name = "Thread Tester",
                ImageM = LoadResource("nHubC_Thread"),
                DefaultConfigBuilder = static _ => 
                    new()
                    {
                        ApplicationTag = "THREAD",
                        Ethernet =
                        {
                            IpAddress = PortUtilities.IP2Uint("172.16.1.8"), 
                            NetworkMask = PortUtilities.IP2Uint("255.255.255.224")
                        }
                    }
            });
            
            // All six inputs get an output mask of zero, so no input is routed anywhere by
            // default; only the GNSS source feeds OUT3 and OUT4.
            Add(new()
            {
                Tag = "POSSHIELD",
                Name = "LandShield/GNSS Interface",
                ImageM = LoadResource("nHubC_PosShield"),
                Notes = "Landshield fixed on IN1/OUT1\nLandshield status info fixed on OUT2",
                DefaultConfigBuilder = static _ =>
                    new()
                    {
                        ApplicationTag = "POSSHIELD",
                        Input1 = { OutputMask = 0x0, BaudRate = 9600, Label = "FROM LSHLD" },
                        Input2 = { OutputMask = 0x0 },
                        Input3 = { OutputMask = 0x0 },
                        Input4 = { OutputMask = 0x0 },
                        Input5 = { OutputMask = 0x0 },
                        Input6 = { OutputMask = 0x0 },
                  
                        Output1 = { BaudRate = 9600, Label = "TO LSHLD" },
                        Output2 = { Label = "JAM INFO" },
                        Output3 = { Label = "TO GPS SWITCH" },
                        Output4 = { Label = "TO GiDE" },
                  
                        Gnss =
                        {
                            OutputMask = PortUtilities.CreateOutputMask(PortIndex.Out3)
                                       | PortUtilities.CreateOutputMask(PortIndex.Out4)
                        }
                    }
            });

            // HasApplicationWindow pairs with the IEC_HUB case in CreateApplicationWindow;
            // changing the tag here without changing it there leaves the entry with no dialog.
            Add(new()
            {
                Tag                  = "IEC_HUB",
                Name                 = "IEC Hub / ECDIS Interface",
                ImageC               = LoadResource("nHubC_IecHub"),
                ImageM               = LoadResource("nHubC_IecMini"),
                HasApplicationWindow = true,
                DefaultConfigBuilder = static _ =>
                {
                    // Inputs are created unrouted (mask 0x00), leaving all routing to the firmware
                    // or the user.
                    SystemConfiguration config = new()
                    {
                        ApplicationTag = "IEC_HUB",
                        Input1 = { OutputMask = 0x00, BaudRate = 38400, Label = "FROM AIS" },
                        Input2 = { OutputMask = 0x00, Label = "FROM RADAR" },
                        Input3 = { OutputMask = 0x00 },
                        Input4 = { OutputMask = 0x00 },
                        Input5 = { OutputMask = 0x00 },
                        Input6 = { OutputMask = 0x00 },
                    };
                    
                    // N2K device labels are set by index 0 to 3; these names match the OP50 and
                    // MFD displays that the IEC dialog assigns slots on.
                    config.Nmea2000.SetDeviceLabel(0, "OP50_P");
                    config.Nmea2000.SetDeviceLabel(1, "OP50_S");
                    config.Nmea2000.SetDeviceLabel(2, "MFD_P");
                    config.Nmea2000.SetDeviceLabel(3, "MFD_S");
                    
                    config.Output1.Label = "TO FLIR";
                    return config;
                }
            });

            // Unlike THREAD and POSSHIELD, this builder uses the tag it is passed rather than a
            // literal, so the stored tag always matches the catalogue entry.
            Add(new()
            {
                Tag                  = "RASP",
                Name                 = "RASP PCU",
                ImageM               = LoadResource("nHubC_RASP"),
                DefaultConfigBuilder = static tag => 
                    new()
                    {
                        ApplicationTag = tag,
                        Ethernet =
                        {
                            IpAddress   = PortUtilities.IP2Uint("172.16.1.9"), 
                            NetworkMask = PortUtilities.IP2Uint("255.255.255.224")
                        }
                    },
                Notes                = ""
            });

            Add(new FirmwareEntry()
            {
                Tag = "SELFTEST",
                Name = "Self Test",
                ImageB = LoadResource("nHub_SelfTest"),
                Notes = "Production Test - Requires production test fixture"
            });
        }

        /// <summary>
        /// Default APNT setup: inputs 1 to 3 are routed only to Ethernet, with per-port baud rates
        /// and a UDP broadcast target on the 192.168.255.x /24 subnet.
        /// </summary>
        private SystemConfiguration BuildApntConfig(string tag)
        {
            return new()
            {
                ApplicationTag = tag,

                Input1 =
                {
                    OutputMask = PortUtilities.CreateOutputMask(PortIndex.EthernetOut),
                    Label = "RS1 IN", BaudRate = 38400
                },

                Input2 =
                {
                    OutputMask = PortUtilities.CreateOutputMask(PortIndex.EthernetOut),
                    Label = "RS2 IN", BaudRate = 38400
                },

                Input3 =
                {
                    OutputMask = PortUtilities.CreateOutputMask(PortIndex.EthernetOut),
                    Label = "RS3 IN", BaudRate = 38400
                },

                Output1 = { Label = "RS1 OUT", BaudRate = 38400 },
                Output2 = { Label = "RS2 OUT", BaudRate = 38400 },
                Output3 = { Label = "RS3 OUT", BaudRate = 9600 },
                Output4 = { Label = "HEADING OUT 1", BaudRate = 4800 },
                Output5 = { Label = "HEADING OUT 2", BaudRate = 4800 },
                Output6 = { Label = "SHIP OUT", BaudRate = 38400 },
                
                Input5 = { Label = "CRPA IN" },

                Gnss = { BaudRate = 115200 },

                Ethernet =
                {
                    IpAddress           = PortUtilities.IP2Uint("192.168.255.10"),
                    NetworkMask         = PortUtilities.IP2Uint("255.255.255.0"),
                    Gateway             = 0x0,
                    UdpListeningPort    = 10110, 
                    UdpRemoteIpAddress  = PortUtilities.IP2Uint("192.168.255.255")
                }
            };
        }

        /// <summary>
        /// Thin wrapper so every image in this catalogue is fetched by its short resource name
        /// through FirmwareTools.
        /// </summary>
        private byte[] LoadResource(string shortName)
        {
            return FirmwareTools.LoadResource(shortName);
        }

        public IEnumerable<FirmwareEntry> Entries => _firmware;

        private void Add(FirmwareEntry entry) => _firmware.Add(entry);

        /// <inheritdoc />
        public FirmwareEntry Bootloader()
        {
            // Type C and Type M hardware share one bootloader image, so the same array is assigned
            // to both.
            var bootloaderC = LoadResource("UsbBootloaderC");
            return new FirmwareEntry()
            {
                Tag    = "BOOTLOADER",
                Name   = "Bootloader",
                ImageB = LoadResource("UsbBootloader"),
                ImageC = bootloaderC,
                ImageM = bootloaderC,
                Notes  = ""
            };
        }

        /// <inheritdoc />
        public FirmwareEntry DisplayFirmware()
        {
            return new FirmwareEntry()
            {
                Tag    = "DISPLAY",
                Name   = "nDisplay Firmware",
                ImageB = LoadResource("DisplayFirmware"),
                Notes  = ""
            };
        }

        public IEditorCapabilities GetCapabilities() => new HubSetCapabilities();
        
#if WINDOWS
        /// <summary>
        /// Returns null for any application tag without a dedicated dialog; callers must handle
        /// that case.
        /// </summary>
        public Window? CreateApplicationWindow(IContext context, Window owner)
        {
            switch (context.ApplicationTag)
            {
                case "DEAD_RECKON":
                {           
                    var dialog = new DeadReckonForm(context) { Owner = owner };
                    // The dead-reckoning dialog needs the current configuration loaded before it
                    // is shown; the IEC dialog reads nothing from it.
                    dialog.LoadConfig(context.Configuration);
                    return dialog;
                }
                
                case "IEC_HUB":
                {
                    return new IECForm(context) { Owner = owner };
                }

                default:
                    return null;
            }
        }
#endif
    }
}
