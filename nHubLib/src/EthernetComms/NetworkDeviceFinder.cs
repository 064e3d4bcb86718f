/*
 * Discovers hubs on the local network by broadcasting a UDP read request for the status block from
 * every active IPv4 Ethernet interface at once, collecting replies until each socket times out.
 * Replies become DeviceInformation entries, de-duplicated by IP address, sorted and stored in
 * Devices, and the first is returned. FindDeviceInformation does the same read against one known
 * address through a UdpDeviceLink, and TryConnect wraps that result in a ConnectionManager-backed
 * nHubDevice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using nHubLib.DeviceComms;
using nHubLib.USBComms;
using Serilog;

namespace nHubLib.EthernetComms
{
    public class NetworkDeviceFinder : IDeviceFinder
    {
        public IList<DeviceInformation> Devices { get; private set; } = new List<DeviceInformation>();

        public static nHubDevice TryConnect(IPAddress address)
        {
            var info = FindDeviceInformation(address);
            // The empty DeviceInformation returned on a timeout is not connected, so the caller
            // gets null.
            if (!info.IsConnected)
            {
                Log.Error("Can't connect to nHub on {Address}", address);
                return null;
            }

            var connection = new ConnectionManager();
            // The link itself opens lazily on the first GetLink, not here.
            connection.ConfigureForDevice(info);

            return new nHubDevice(connection);
        }

        public DeviceInformation FindDevice()
        {
            var devices = new ConcurrentBag<DeviceInformation>();
            // One long-running task per interface address; WaitAll blocks until every interface's
            // listen loop has ended.
            Task.WaitAll(FindAllNetworkInterfaceAddresses().Select(address => Task.Factory.StartNew(() =>
                                                                                                    {
                                                                                                        Log.Information("Checking with local address {Address}", address);
                                                                                                        CheckOneInterface(address.address, devices);
                                                                                                    },
                                                                                                    TaskCreationOptions.LongRunning)).ToArray());

            // A hub heard on several interfaces keeps only one entry, then addresses are ordered
            // by IPAddressComparer.
            Devices = devices.DistinctBy(dev => dev.IpAddress)
                             .OrderBy(dev => dev.IpAddress, new IPAddressComparer())
                             .ToList();

            // With no replies, an empty unconnected DeviceInformation is returned.
            return Devices.FirstOrDefault() ?? new DeviceInformation();
        }

        public bool AutomaticallyAttemptConnection { get { return false; } }

        private void CheckOneInterface(IPAddress localAddress, ConcurrentBag<DeviceInformation> devices)
        {
            try
            {
                var destination = new IPEndPoint(IPAddress.Broadcast, 5768);
                // Binding to the interface's own address sends the broadcast out of that
                // interface; port 0 takes any free local port.
                using var udpClient = new UdpClient(new IPEndPoint(localAddress, 0));
                // The 50 ms timeout ends collection: when no further reply arrives within it,
                // WaitForResponse throws TimeoutException, caught below.
                udpClient.Client.ReceiveTimeout = 50;
                udpClient.Client.EnableBroadcast = true;

                const int VersionInfoAddress = (int)MemoryMap.SystemControlAndStatus;
                const int StatusBlockLength = 512;
                // The request is a bare header asking for 512 bytes of the status area; each reply
                // carries that block after its header.
                var request = UdpDeviceLink.BuildReadRequest(VersionInfoAddress, StatusBlockLength);
                udpClient.Client.SendTo(request, destination);
                Log.Debug("Querying for devices on {Address}", destination);

                // Runs until a receive times out or the socket fails; each reply adds one device.
                while (true)
                {
                    var response = UdpDeviceLink.WaitForResponse(udpClient, VersionInfoAddress, out var remote);
                    devices.Add(ConvertSystemStatusToDeviceInfo(response, remote.Address));
                }
            }
            catch (TimeoutException) { }
            catch (SocketException) { }
        }

        private static DeviceInformation ConvertSystemStatusToDeviceInfo(ReadOnlySpan<byte> response, IPAddress remoteAddress)
        {
            var reachability = FindAllNetworkInterfaceAddresses().ToList().FirstOrDefault(net => net.network.Contains(remoteAddress));
            // A default tuple means no subnet matched, so Reachability stays null.
            var via = reachability.address == null && reachability.network == default ? null : $"Reachable via {reachability.address}";
            return new DeviceInformation(remoteAddress, via, new SystemInfo(response.ToArray()));
        }

        public bool DeviceFound => Devices.Count > 0;

        private static IEnumerable<(IPAddress address, IPNetwork network)> FindAllNetworkInterfaceAddresses()
        {
            // Only IPv4 unicast addresses are used, each paired with its prefix length as an
            // IPNetwork.
            return FindAllNetworkInterfaces().SelectMany(ifc => ifc.GetIPProperties()
                                                                   .UnicastAddresses
                                                                   .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork)
                                                                   .Select(addr => (addr.Address, new IPNetwork(addr.Address, addr.PrefixLength))));
        }

        private static IEnumerable<NetworkInterface> FindAllNetworkInterfaces()
        {
            // Interfaces that are down or not of Ethernet type, such as wireless ones, are
            // skipped.
            return NetworkInterface.GetAllNetworkInterfaces()
                                   .Where(ifc => ifc.OperationalStatus == OperationalStatus.Up &&
                                                 ifc.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
        }

        public static DeviceInformation FindDeviceInformation(IPAddress address)
        {
            // Unlike the broadcast scan, this read uses the link's 2500 ms timeout with up to
            // three tries.
            using var link = new UdpDeviceLink(address);
            try
            {
                const int VersionInfoAddress = (int)MemoryMap.SystemControlAndStatus;
                const int VersionInfoLength = 512;
                var status = link.Read(VersionInfoAddress, VersionInfoLength);
                return ConvertSystemStatusToDeviceInfo(status, address);
            }
            catch (TimeoutException)
            {
                // A silent address gives an empty, unconnected entry; other exceptions propagate.
                return new DeviceInformation();
            }
        }
    }
}
