/*
 * Links to no device: every Read and Write throws IOException, and Read first blocks for 500 ms,
 * slowing any caller that retries reads in a loop.
 */
using nHubLib.DeviceComms;
using System;
using System.IO;
using System.Threading;

namespace nHubLib.USBComms;
public class NullDeviceLink : IDeviceLink
{
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    public byte[] Read(int startAddress, int length)
    {
        Thread.Sleep(500);
        throw new IOException("Null Link - not connected");
    }

    public void Write(int startAddress, byte[] data)
    {
        throw new IOException("Null Link - not connected");
    }
}
