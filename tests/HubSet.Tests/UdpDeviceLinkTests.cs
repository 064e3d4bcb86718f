/*
 * Tests UdpDeviceLink and NetworkDeviceFinder against a hub that the test plays itself on a
 * loopback address. ScriptedHub counts each request on a background thread and sends back whatever
 * its reply function returns. A test can therefore bend one field of an otherwise valid
 * acknowledgement, then check both the exception and how many requests the client sent.
 */
using System.Net;
using System.Net.Sockets;
using nHubLib.DeviceComms;
using nHubLib.EthernetComms;
using Xunit;

namespace HubSet.Tests;

/// <summary>
/// A hub played by the test on UDP port 5768 of a loopback address: it counts requests and answers
/// each with what the reply function makes of it (null: no answer).
/// </summary>
internal sealed class ScriptedHub : IDisposable
{
    private readonly UdpClient _socket;
    private readonly Thread _thread;
    /// <summary>
    /// The receive thread changes this with Interlocked, and Requests reads it through Volatile so
    /// the test thread sees the latest count.
    /// </summary>
    private int _requests;
    private volatile bool _disposed;

    public ScriptedHub(string address, Func<byte[], byte[]?> reply)
    {
        _socket = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 5768));
        _thread = new Thread(() =>
        {
            try
            {
                while (!_disposed)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var request = _socket.Receive(ref remote);
                    // Receive can still return after Dispose has set the flag, and this check
                    // keeps that late request from being counted or answered.
                    if (_disposed)
                    {
                        return;
                    }
                    Interlocked.Increment(ref _requests);
                    if (reply(request) is { } answer)
                    {
                        _socket.Send(answer, answer.Length, remote);
                    }
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
        }) { IsBackground = true };
        _thread.Start();
    }

    public int Requests => Volatile.Read(ref _requests);

    /// <summary>The header of the request with a full sector claimed, and a zeroed sector.</summary>
    public static byte[] Acknowledge(byte[] request)
    {
        var reply = new byte[16 + 512];
        // The first 12 bytes of the request are echoed back, then offset 12 carries the claimed
        // length as a 32-bit value.
        request.AsSpan(0, 12).CopyTo(reply);
        BitConverter.TryWriteBytes(reply.AsSpan(12), 512);
        return reply;
    }

    public void Dispose()
    {
        // Closing the socket makes the blocked Receive throw, and the catch ends the thread
        // quietly, so Join returns.
        _disposed = true;
        _socket.Dispose();
        _thread.Join();
    }
}

public class UdpDeviceLinkTests
{
    private const string Address = "127.0.0.2";

    [Theory]
    [InlineData(0, 0x11111111u)] // signature
    [InlineData(8, 0x02000200u)] // address
    [InlineData(12, 256u)]       // length
    [InlineData(-1, 0u)]         // shorter than a header
    public void MismatchedReplyRaisesDeviceLinkExceptionWithoutRetry(int field, uint value)
    {
        using var hub = new ScriptedHub(Address, request =>
        {
            var reply = ScriptedHub.Acknowledge(request);
            if (field < 0)
            {
                // Eight bytes is shorter than the 16-byte header that Acknowledge builds.
                return reply[..8];
            }
            BitConverter.TryWriteBytes(reply.AsSpan(field), value);
            return reply;
        });
        using var link = new UdpDeviceLink(IPAddress.Parse(Address));

        Assert.Throws<DeviceLinkException>(() => link.Read(0x2000000, 512));
        // A single request shows the link gave up on the first bad reply instead of retrying.
        Assert.Equal(1, hub.Requests);
    }

    [Fact]
    public void SilentHubTimesOutAfterThreeTriesAndIsNotFound()
    {
        using var hub = new ScriptedHub(Address, _ => null);

        var info = NetworkDeviceFinder.FindDeviceInformation(IPAddress.Parse(Address));

        Assert.False(info.IsConnected);
        Assert.Equal(ProductType.Unknown, info.ProductType);
        // Three unanswered requests show the finder retries on timeout, unlike in the mismatch
        // cases.
        Assert.Equal(3, hub.Requests);
    }
}
