/*
 * Holds the single device link for the selected hub and opens it lazily. ConfigureForDevice
 * records which device to use and drops the open link when the target changes. GetLink then builds
 * a USB, UDP or NFC link from that information on first use, and Disconnect or ReportIoException
 * put back a NullDeviceLink so a later GetLink reconnects. An NFC reader, looked up at
 * construction, also decides which device finder BuildDeviceFinder returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using nHubLib.DeviceComms;
using nHubLib.EthernetComms;
using nHubLib.NFC;
using nHubLib.USBComms;

namespace nHubLib.DeviceComms
{
    public class ConnectionManager : IConnectionManager
    {
        private readonly object _connectionManagementLock = new object();
        private DeviceInformation _deviceInfo = new DeviceInformation();
        private IDeviceLink _deviceLink = new NullDeviceLink();

        public ProductType ProductType
        {
            get { return _deviceInfo.ProductType; }
        }

        public bool UsingNfcReader
        {
            get { return NfcReader != null; }
        }

        public ConnectionManager()
        {
            var readers = SmartCardReaderEnumerator.FindReaders(CancellationToken.None);
            // Only the first reader whose name contains OMNIKEY is used; with none, NfcReader is
            // null and no NFC link or finder is built while it stays so.
            NfcReader = readers.FirstOrDefault(rd => rd.Name.Contains("OMNIKEY"));
            NfcReader?.BuildContext();
        }

        public SmartCardReader NfcReader { get; set; }

        public void ConfigureForDevice(DeviceInformation deviceInformation)
        {
            // A change of drive, a different non-null IP address, the NFC flag or the application
            // tag closes the current link; a null new address does not count as a change.
            if (deviceInformation.DriveLetter != _deviceInfo.DriveLetter ||
                (deviceInformation.IpAddress != null && !deviceInformation.IpAddress.Equals(_deviceInfo.IpAddress)) ||
                deviceInformation.IsNfc != _deviceInfo.IsNfc ||
                deviceInformation.ApplicationTag != _deviceInfo.ApplicationTag)
            {
                Disconnect();
            }

            // Stored after Disconnect, which resets the info, so the new target is the one kept.
            _deviceInfo = deviceInformation;
        }

        public IDeviceLink GetLink()
        {
            lock (_connectionManagementLock)
            {
                // Only a NullDeviceLink triggers a connection attempt; if that attempt fails, the
                // NullDeviceLink itself is returned.
                if (_deviceLink is NullDeviceLink)
                {
                    TryConnection();
                }

                return _deviceLink;
            }
        }

        public void ReportIoException()
        {
            Disconnect();
        }

        public void Disconnect()
        {
            lock (_connectionManagementLock)
            {
                _deviceLink.Dispose();
                _deviceLink = new NullDeviceLink();
                // With the info cleared, TryConnection matches no branch, so GetLink can't
                // reconnect until ConfigureForDevice is called again.
                _deviceInfo = new DeviceInformation();
            }
        }

        public void Dispose()
        {
            _deviceLink.Dispose();
            GC.SuppressFinalize(this);
        }

        public DeviceInformation DeviceInformation { get { return _deviceInfo; } }

        public bool IsUdpConnection
        {
            get { return DeviceInformation.IsUdpConnection; }
        }

        private void TryConnection()
        {
            // A drive letter takes precedence over an IP address, and both over NFC.
            if (_deviceInfo.DriveLetter is {} driveLetter)
            {
                try
                {
                    // The drive is probed first, so an IOException leaves NullDeviceLink in place
                    // and the next GetLink tries again.
                    UsbDeviceFinder.SafelyReadApplicationTag(driveLetter);
                    _deviceLink = new UsbDeviceLink(driveLetter);
                }
                catch (IOException)
                { }
            }
            else if (_deviceInfo.IpAddress is { } ipAddress)
            {
                try
                {
                    _deviceLink = new UdpDeviceLink(ipAddress);
                }
                catch (IOException)
                { }
            }
            else if (_deviceInfo.IsNfc && NfcReader != null)
            {
                _deviceLink = new NfcDeviceLink(NfcReader);
            }
        }

        public IDeviceFinder BuildDeviceFinder()
        {
            if (NfcReader != null)
            {
                return new NfcDeviceFinder(NfcReader);
            }

            // Without an NFC reader, discovery falls back to USB drives.
            return new UsbDeviceFinder();
        }
    }
}
