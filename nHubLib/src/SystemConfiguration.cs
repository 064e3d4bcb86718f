/*
 * Holds every hub setting as one object tree and converts it both ways: Serialize and Deserialize
 * handle the bytes the device keeps, while SerialiseToJson, SaveToFile and LoadFromFile handle
 * settings files on disk. GetPortConfig lets port-oriented code reach the block behind a PortIndex
 * without knowing which property holds it. The two paths are independent: a file round-trip never
 * touches protobuf, and the byte form never touches JSON.
 */
using System.Text.Json;
using nHubLib.Configuration;
using ProtoBuf;

namespace nHubLib
{
    /// <summary>
    /// The whole hub configuration. The device stores it in protobuf form through
    /// ConfigurationTypeModel (field numbers below match it); settings files hold it as JSON through
    /// ConfigurationJsonContext. The constructor creates every nested block, so builders can set
    /// nested values directly.
    /// </summary>
    [ProtoContract]
    public class SystemConfiguration
    {
        /// <summary>
        /// Port, relay and power blocks start from their own defaults, while ProjectTitle,
        /// ApplicationTag and ApplicationDataBlock are left null.
        /// </summary>
        public SystemConfiguration()
        {
            Input1 = new PortConfiguration();
            Input2 = new PortConfiguration();
            Input3 = new PortConfiguration();
            Input4 = new PortConfiguration();
            Input5 = new PortConfiguration();
            Input6 = new PortConfiguration();
            Output1 = new PortConfiguration();
            Output2 = new PortConfiguration();
            Output3 = new PortConfiguration();
            Output4 = new PortConfiguration();
            Output5 = new PortConfiguration();
            Output6 = new PortConfiguration();
            Ethernet = new EthernetConfiguration();
            // Only this block gets explicit values: empty KnownDevices and DeviceLabels
            // collections, so code can add entries at once without a null check.
            Nmea2000 = new Nmea2000Configuration { KnownDevices = [], DeviceLabels = [] };
            Relay1 = new DigitalOutputConfiguration();
            Relay2 = new DigitalOutputConfiguration();
            Gnss = new PortConfiguration();
            MiniIn = new PortConfiguration();
            MiniOut = new PortConfiguration();
            MiniUart01 = new PortConfiguration();
            MiniUart23 = new PortConfiguration();
            MiniUart45 = new PortConfiguration();
            PowerOut1 = new PowerOutputConfiguration();
            PowerOut2 = new PowerOutputConfiguration();
            PowerOut3 = new PowerOutputConfiguration();
            PowerOut4 = new PowerOutputConfiguration();
            PowerOut5 = new PowerOutputConfiguration();
            PowerOut6 = new PowerOutputConfiguration();
        }

        /// <summary>
        /// The ProtoMember numbers are the field identities in the stored bytes. Renaming a
        /// property does not change them, but renumbering one stops previously stored
        /// configurations from reading back as before. A new property needs a number not used in
        /// this class; gaps such as 13 to 15 are free here.
        /// </summary>
        [ProtoMember(1)] public PortConfiguration Input1 { get; set; }
        [ProtoMember(2)] public PortConfiguration Input2 { get; set; }
        [ProtoMember(3)] public PortConfiguration Input3 { get; set; }
        [ProtoMember(4)] public PortConfiguration Input4 { get; set; }
        [ProtoMember(5)] public PortConfiguration Input5 { get; set; }
        [ProtoMember(6)] public PortConfiguration Input6 { get; set; }
        [ProtoMember(7)] public PortConfiguration Output1 { get; set; }
        [ProtoMember(8)] public PortConfiguration Output2 { get; set; }
        [ProtoMember(9)] public PortConfiguration Output3 { get; set; }
        [ProtoMember(10)] public PortConfiguration Output4 { get; set; }
        [ProtoMember(11)] public PortConfiguration Output5 { get; set; }
        [ProtoMember(12)] public PortConfiguration Output6 { get; set; }
        [ProtoMember(16)] public EthernetConfiguration Ethernet { get; set; }
        [ProtoMember(20)] public Nmea2000Configuration Nmea2000 { get; set; }
        [ProtoMember(25)] public DigitalOutputConfiguration Relay1 { get; set; }
        [ProtoMember(26)] public DigitalOutputConfiguration Relay2 { get; set; }
        [ProtoMember(30)] public PortConfiguration Gnss { get; set; }
        [ProtoMember(31)] public PortConfiguration MiniIn { get; set; }
        [ProtoMember(32)] public PortConfiguration MiniOut { get; set; }
        [ProtoMember(33)] public PortConfiguration MiniUart01 { get; set; }
        [ProtoMember(34)] public PortConfiguration MiniUart23 { get; set; }
        [ProtoMember(35)] public PortConfiguration MiniUart45 { get; set; }
        [ProtoMember(40)] public string? ProjectTitle { get; set; }
        [ProtoMember(50)] public string? ApplicationTag { get; set; }
        [ProtoMember(51)] public byte[]? ApplicationDataBlock { get; set; }
        [ProtoMember(61)] public PowerOutputConfiguration PowerOut1 { get; set; }
        [ProtoMember(62)] public PowerOutputConfiguration PowerOut2 { get; set; }
        [ProtoMember(63)] public PowerOutputConfiguration PowerOut3 { get; set; }
        [ProtoMember(64)] public PowerOutputConfiguration PowerOut4 { get; set; }
        [ProtoMember(65)] public PowerOutputConfiguration PowerOut5 { get; set; }
        [ProtoMember(66)] public PowerOutputConfiguration PowerOut6 { get; set; }

        /// <summary>
        /// Both directions of a port share one settings block, e.g. MiniUart01Rx and MiniUart01Tx.
        /// Display has no settings and throws, as does any port not listed.
        /// </summary>
        public IPortConfiguration GetPortConfig(PortIndex index)
        {
            // Each arm is target-typed to IPortConfiguration, so every block type returned here
            // implements it. Relay1, Relay2 and the PowerOut blocks have no PortIndex, so they are
            // reached only through their properties. For example, GnssIn and GnssOut both yield
            // Gnss.
            return index switch
            {
                PortIndex.In1 => Input1,
                PortIndex.In2 => Input2,
                PortIndex.In3 => Input3,
                PortIndex.In4 => Input4,
                PortIndex.In5 => Input5,
                PortIndex.In6 => Input6,
                PortIndex.Out1 => Output1,
                PortIndex.Out2 => Output2,
                PortIndex.Out3 => Output3,
                PortIndex.Out4 => Output4,
                PortIndex.Out5 => Output5,
                PortIndex.Out6 => Output6,
                PortIndex.Nmea2000In or PortIndex.Nmea2000Out => Nmea2000,
                PortIndex.EthernetIn or PortIndex.EthernetOut => Ethernet,
                PortIndex.GnssIn or PortIndex.GnssOut => Gnss,
                PortIndex.MiniIn => MiniIn,
                PortIndex.MiniOutRx or PortIndex.MiniOutTx => MiniOut,
                PortIndex.MiniUart01Rx or PortIndex.MiniUart01Tx => MiniUart01,
                PortIndex.MiniUart23Rx or PortIndex.MiniUart23Tx => MiniUart23,
                PortIndex.MiniUart45Rx or PortIndex.MiniUart45Tx => MiniUart45,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

#pragma warning disable PBN9001 // ConfigurationTypeModel is the generated model for the stored format
        /// <summary>
        /// The device's stored format: protobuf through ConfigurationTypeModel.
        /// </summary>
        public byte[] Serialize()
        {
            using var stream = new MemoryStream();
            ConfigurationTypeModel.Instance.Serialize(stream, this);
            // ToArray returns exactly the bytes written, not the stream's larger internal buffer,
            // and it runs before the using declaration disposes the stream.
            return stream.ToArray();
        }

        public static SystemConfiguration Deserialize(byte[] data, int offset, int length)
        {
            // Parses only data[offset..offset + length], so the configuration can be read in place
            // inside a larger buffer without copying. A range outside the array throws
            // ArgumentOutOfRangeException from the ReadOnlyMemory constructor before any parsing
            // starts.
            return ConfigurationTypeModel.Instance.Deserialize<SystemConfiguration>(new ReadOnlyMemory<byte>(data, offset, length));
        }
#pragma warning restore PBN9001

        /// <summary>
        /// The settings file format: indented JSON through ConfigurationJsonContext.
        /// </summary>
        public string SerialiseToJson()
        {
            // Uses the source-generated ConfigurationJsonContext metadata rather than reflection,
            // so the JSON shape follows whatever options that context declares.
            return JsonSerializer.Serialize(this, ConfigurationJsonContext.Default.SystemConfiguration);
        }

        public void SaveToFile(string filename)
        {
            // Replaces the whole contents of any existing file with the JSON text.
            File.WriteAllText(filename, SerialiseToJson());
        }

        public static SystemConfiguration LoadFromFile(string filename)
        {
            // A missing file throws FileNotFoundException, and empty or malformed text throws
            // JsonException. Only a file holding the JSON literal null falls through to a new
            // default configuration.
            return JsonSerializer.Deserialize(File.ReadAllText(filename), ConfigurationJsonContext.Default.SystemConfiguration)
                   ?? new SystemConfiguration();
        }
    }
}
