/*
 * Serves a single caller-supplied link as the connection, with no device discovery, reconnection
 * or error recovery; GetLink always returns that same link.
 */
using nHubLib.DeviceComms;
using nHubLib.NFC;
using System;

namespace nHubLib.USBComms;

public class DirectConnectionManager : IConnectionManager
{
    private readonly IDeviceLink _link;

    public DirectConnectionManager(IDeviceLink link)
    {
        _link = link;
    }

    public IDeviceLink GetLink()
    {
        return _link;
    }

    public void ReportIoException()
    {
    }

    /// <summary>
    /// The link is the caller's, fixed at construction, so there is nothing to reconfigure.
    /// </summary>
    public void ConfigureForDevice(DeviceInformation deviceInformation)
    {
    }

    /// <summary>
    /// Disconnect and Dispose both dispose the same link, so after either one GetLink still returns
    /// that disposed link.
    /// </summary>
    public void Disconnect()
    {
        _link.Dispose();
    }

    public bool UsingNfcReader => false;

    public DeviceInformation DeviceInformation => new('Z', ["NHUB", "DIRECT"]);

    public void Dispose()
    {
        _link.Dispose();
        GC.SuppressFinalize(this);
    }
}
