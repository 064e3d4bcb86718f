/*
 * Exposes an EthernetConfiguration as strings for data binding. Each getter formats a stored
 * address or port. Each setter parses the text and writes it back, keeping the stored value when
 * the text does not parse. PortConfiguration must be assigned before any other property is read or
 * written, since every accessor goes through it.
 */
using System;
using System.Net;
using nHubLib;

namespace HubSet;

public class EthernetConfigurationFormViewModel
{
    public string PortLabel
    {
        get => PortConfiguration.Label;
        set => PortConfiguration.Label = value;
    }

    public EthernetConfiguration PortConfiguration { get; set; }

    public string PortName => "Ethernet";

    public string PortIPAddress
    {
        get => FormatAddress(PortConfiguration.IpAddress);
        // On bad input SafeSetIp returns the old address, so the field is always assigned but
        // keeps its value.
        set => PortConfiguration.IpAddress = SafeSetIp(value, PortConfiguration.IpAddress);
    }

    public string NetworkMask
    {
        get => FormatAddress(PortConfiguration.NetworkMask);
        set => PortConfiguration.NetworkMask = SafeSetIp(value, PortConfiguration.NetworkMask);
    }

    public string Gateway
    {
        get => FormatAddress(PortConfiguration.Gateway);
        set => PortConfiguration.Gateway = SafeSetIp(value, PortConfiguration.Gateway);
    }

    public string TcpServerPort
    {
        get => PortConfiguration.TcpListeningPort.ToString();
        set => PortConfiguration.TcpListeningPort = SafeParseInt(value, PortConfiguration.TcpListeningPort);
    }

    public string UdpPort
    {
        get => PortConfiguration.UdpListeningPort.ToString();
        set => PortConfiguration.UdpListeningPort = SafeParseInt(value, PortConfiguration.UdpListeningPort);
    }

    public string N2KUdpPort
    {
        get => PortConfiguration.N2KUdpDestinationPort.ToString();
        set => PortConfiguration.N2KUdpDestinationPort = SafeParseInt(value, PortConfiguration.N2KUdpDestinationPort);
    }

    public string N2KUdpListenPort
    {
        get => PortConfiguration.N2KUdpListenPort.ToString();
        set => PortConfiguration.N2KUdpListenPort = SafeParseInt(value, PortConfiguration.N2KUdpListenPort);
    }

    public string UdpRemoteIpAddress
    {
        get => FormatAddress(PortConfiguration.UdpRemoteIpAddress);
        set => PortConfiguration.UdpRemoteIpAddress = SafeSetIp(value, PortConfiguration.UdpRemoteIpAddress);
    }

    public string TcpClientPort
    {
        get => PortConfiguration.TcpClientPort.ToString();
        set => PortConfiguration.TcpClientPort = SafeParseInt(value, PortConfiguration.TcpClientPort);
    }

    public string TcpClientIPAddress
    {
        get => FormatAddress(PortConfiguration.TcpClientIpAddress);
        set => PortConfiguration.TcpClientIpAddress = SafeSetIp(value, PortConfiguration.TcpClientIpAddress);
    }

    public string PingTargetIPAddress
    {
        get => FormatAddress(PortConfiguration.PingTargetIpAddress);
        set => PortConfiguration.PingTargetIpAddress = SafeSetIp(value, PortConfiguration.PingTargetIpAddress);
    }

    private string FormatAddress(uint ipAddress)
    {
        return new IPAddress(ipAddress).ToString();
    }

    private uint SafeSetIp(string value, uint existingAddress)
    {
        // Only an IPv4 address fits the uint; anything else keeps the existing address.
        if (IPAddress.TryParse(value, out IPAddress? ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            return BitConverter.ToUInt32(ip.GetAddressBytes());
            
        return existingAddress;
    }

    private int SafeParseInt(string value, int existingValue)
    {
        // Only the integer format is checked. "8080" is stored, while "", "80a" or a value beyond
        // int range leaves the existing value in place.
        if (int.TryParse(value, out int newValue))
            return newValue;
            
        return existingValue;
    }
}
