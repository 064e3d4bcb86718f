/*
 * Exception for malformed link replies, thrown by UdpDeviceLink on bad headers.
 */
using System;

namespace nHubLib.DeviceComms
{
    public class DeviceLinkException : Exception
    {
        public DeviceLinkException(string message)
            : base(message)
        { }
    }
}
