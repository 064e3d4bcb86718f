/*
 * Maps address-based link reads and writes onto an NFC tag, where only a few addresses do
 * anything. Reading the configuration area loads it from the tag, reading port status checks the
 * tag is still present, and writing configuration or crypto keys stores them on the tag. Every
 * other read returns zeros and every other write is ignored.
 */
using System;
using System.IO;
using System.Threading;
using nHubLib.NFC;
using nHubLib.Utilities;

namespace nHubLib.DeviceComms
{
    public class NfcDeviceLink : IDeviceLink
    {
        private readonly SmartCardReader _reader;
        private DateTime _nextConnectionCheckAt = DateTime.UtcNow;

        public NfcDeviceLink(SmartCardReader reader)
        {
            _reader = reader;
        }

        public byte[] Read(int startAddress, int length)
        {
            if (startAddress == (int)MemoryMap.SystemConfigurationStart)
            {
                var config = NfcHubConnection.ReadConfiguration(_reader, new Progress<ProgressReport>(), CancellationToken.None);
                var data = new byte[length];
                config.CopyTo(data, 0);
                return data;
            }

            if (startAddress == (int)MemoryMap.PortStatusStart)
            {
                // Port status polls double as a presence check; the data returned is still all
                // zeros.
                ThrowIfCardDisconnected();
            }

            return new byte[length];
        }

        private void ThrowIfCardDisconnected()
        {
            if (DateTime.UtcNow > _nextConnectionCheckAt)
            {
                // The card is probed at most once every 5 seconds; the deadline moves before the
                // probe, so after a failure the next probe also waits 5 seconds.
                _nextConnectionCheckAt = DateTime.UtcNow.AddSeconds(5.0);
                try
                {
                    // If the reader reports no connection, no probe is made and no exception is
                    // raised.
                    if (_reader.IsConnected)
                    {
                        _reader.ReadCardID();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure reading the card ID surfaces as IOException.
                    throw new IOException("Tag removed", ex);
                }
            }
        }

        public void Write(int startAddress, byte[] data)
        {
            if (startAddress == (int)MemoryMap.SystemConfigurationStart)
            {
                NfcHubConnection.WriteConfiguration(_reader, data, new Progress<ProgressReport>(), CancellationToken.None);
            }
            else if (startAddress == (int)MemoryMap.CryptoKeys)
            {
                // Only the first 40 bytes are written; data shorter than 40 bytes throws.
                NfcHubConnection.WriteCryptoKey(_reader, data.AsSpan(0, 40), new Progress<ProgressReport>(), CancellationToken.None);
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
