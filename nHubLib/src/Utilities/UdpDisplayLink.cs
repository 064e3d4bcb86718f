using System;
using System.Net;
using System.Net.Sockets;

namespace nHubLib.Utilities;

/// <summary>
/// Sends and receives display packets on a fixed multicast group at the given port.
/// </summary>
public class UdpDisplayLink : IDisposable
{
    private readonly int _port;
    private readonly bool _receiver;
    private readonly UdpClient _client = new();
    private IPEndPoint _remoteEp;

    public UdpDisplayLink(int port, bool receiver)
    {
        _port = port;
        _receiver = receiver;
    }

    public void Start()
    {
        var multicastIPAddress = IPAddress.Parse("239.1.1.87");
        // Only a receiver binds to the port, and it accepts on any local interface. It binds
        // before joining the group, as the join needs a bound socket on some platforms.
        if (_receiver) _client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

        // Start must run before SendPacket, otherwise _remoteEp is still null.
        _client.JoinMulticastGroup(multicastIPAddress);
        _remoteEp = new IPEndPoint(multicastIPAddress, _port);
    }

    public void SendPacket(byte[] packet)
    {
        _client.Send(packet, packet.Length, _remoteEp);
    }

    /// <summary>
    /// Does not block. An empty array means nothing was waiting, so a caller cannot tell that apart
    /// from a zero-length datagram.
    /// </summary>
    public byte[] CheckForReceivedPacket()
    {
        if (_client.Available > 0)
        {
            IPEndPoint remoteEp = new(0, 0);
            return _client.Receive(ref remoteEp);
        }

        return [];
    }

    public void Dispose()
    {
        _client.Close();
        GC.SuppressFinalize(this);
    }
}
