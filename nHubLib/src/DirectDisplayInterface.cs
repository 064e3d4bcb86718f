using System;
using System.IO.Ports;

namespace nHubLib;

/// <summary>
/// This is created by the LIBRARY user, because it refers to a specific serial port
/// </summary>
public sealed class DirectDisplayInterface : DisplayInterfaceBase, IDisposable
{
    readonly SerialPort _port;

    public DirectDisplayInterface(string portName)
    {
        // The port is opened here, so a missing or busy port makes the constructor throw; 115200
        // baud, 8 data bits, no parity, one stop bit.
        _port = new(portName, 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
        _port.ReadTimeout = 500;
        _port.Open();
    }

    protected override NmeaSentence SendPacketAndWaitForReply(byte[] txPacket)
    {
        SendPacketWithoutReply(txPacket);
        // ReadLine blocks until a newline arrives and throws TimeoutException after the 500 ms
        // read timeout.
        string line = _port.ReadLine();
        return NmeaSentence.FromReceivedSentence(line);
    }

    protected override void SendPacketWithoutReply(byte[] txPacket)
    {
        _port.Write(txPacket, 0, txPacket.Length);
    }

    public void Dispose()
    {
        _port.Close();
    }
}
