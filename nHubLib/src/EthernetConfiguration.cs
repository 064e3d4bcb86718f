using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.Json.Serialization;
using nHubLib.Configuration;
using ProtoBuf;

namespace nHubLib
{
    [ProtoContract]
    public class EthernetConfiguration : IPortConfiguration
    {
        public EthernetConfiguration()
        {
            IpAddress = ParseIp("192.168.20.1");
            NetworkMask = ParseIp("255.255.255.0");
            Gateway = ParseIp("192.168.20.1");
            UdpListeningPort = 10110;
            UdpRemoteIpAddress = ParseIp("255.255.255.255");
            TcpListeningPort = 23;
            ActivityTimeoutMilliseconds = 3000;
            OutputMask = 0xFFFFFFFF;
            // Invalid means this port backs up no input, so IsBackup reads false.
            BackupForInput = PortIndex.Invalid;
        }

        private static uint ParseIp(string address) => BitConverter.ToUInt32(IPAddress.Parse(address).GetAddressBytes());

        /// <summary>
        /// IsRequired makes protobuf-net write every member, even one equal to its DefaultValue, so
        /// on load a stored value always replaces the constructor default.
        /// </summary>
        [ProtoMember(2, IsRequired = true)]
        public string? ExcludeFilter { get; set; }
        [ProtoMember(3, IsRequired = true)]
        public string? IncludeFilter { get; set; }

        [ProtoMember(4, IsRequired = true)]
        [DefaultValue(0xFFFFFFFF)]
        public uint OutputMask { get; set; }

        [ProtoMember(5, IsRequired = true)]
        public string? Label { get; set; }

        [ProtoMember(6, IsRequired = true)]
        [DefaultValue(PortIndex.Invalid)]
        public PortIndex BackupForInput { get; set; }
        [ProtoMember(7, IsRequired = true)]
        public int ActivityTimeoutMilliseconds { get; set; }

        [ProtoMember(10, IsRequired = true)]
        /// <summary>
        /// This device IP address
        /// </summary>
        public uint IpAddress { get; set; }
        [ProtoMember(11, IsRequired = true)]
        public uint NetworkMask { get; set; }
        [ProtoMember(12, IsRequired = true)]
        /// <summary>
        /// IP Gateway
        /// </summary>
        public uint Gateway { get; set; }

        [ProtoMember(13, IsRequired = true)]
        [DefaultValue(10110)]
        public int UdpListeningPort { get; set; }

        /// <summary>
        /// Tag numbers, not source order, identify fields in stored data; keep each number
        /// unchanged and unique.
        /// </summary>
        [ProtoMember(18, IsRequired = true)]
        [DefaultValue(0xFFFFFFFF)]
        /// <summary>
        /// UDP client destination, default UDP broadcast
        /// </summary>
        public uint UdpRemoteIpAddress { get; set; }

        [ProtoMember(14, IsRequired = true)]
        [DefaultValue(23)]
        public int TcpListeningPort { get; set; }

        [ProtoMember(15, IsRequired = true)]
        [DefaultValue(0)]
        /// <summary>
        /// If configured (non zero), this device is configured as a client to this remote port.
        /// </summary>
        public int TcpClientPort { get; set; }
        [ProtoMember(16, IsRequired = true)]
        [DefaultValue(0)]
        public uint TcpClientIpAddress { get; set; }

        [ProtoMember(19, IsRequired = true)]
        [DefaultValue(0)]
        /// <summary>
        /// If set to zero, the default PGN 126720 UDP port is used.
        /// Port that is the destination for NMEA2000 bus encapsulated over UDP
        /// </summary>
        public int N2KUdpDestinationPort { get; set; }

        [ProtoMember(21, IsRequired = true)]
        [DefaultValue(0)]
        /// <summary>
        /// If set to zero, the default PGN 126720 UDP port is used.
        /// Port to listen to for NMEA2000 bus encapsulated over UDP
        /// </summary>
        public int N2KUdpListenPort { get; set; }

        [ProtoMember(17, IsRequired = true)]
        [DefaultValue(false)]
        public bool Transmit450 { get; set; }

        /// <summary>
        /// IP address that is pinged from high level pingers
        /// </summary>
        [ProtoMember(20, IsRequired = true)]
        [DefaultValue(0)]
        public uint PingTargetIpAddress { get; set; }

        /// <summary>
        /// The setter discards its input; this port always reports 50000.
        /// </summary>
        public int BaudRate { get => 50000; set { } }

        /// <summary>
        /// Derived from BackupForInput, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsBackup => BackupForInput != PortIndex.Invalid;
    }
}
