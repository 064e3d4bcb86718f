/*
 * Drives an nHub-family device entirely by reading and writing fixed addresses over a link taken
 * from the connection manager. Memory regions such as FRAM, serial flash, configuration, trace and
 * status pages are addressed as a MemoryMap base plus an offset. Actions are requested by writing
 * a signed control block to the system control page. Firmware updates erase, write in 8 KiB
 * chunks, read back and compare, then jump to the application or mark a pending image and reboot.
 * Per-port trace readers are cached between polls, and port status is polled every 500 ms through
 * an observable.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using nHubLib.DeviceComms;
using nHubLib.Firmware;
using nHubLib.Trace;
using nHubLib.USBComms;
using nHubLib.Utilities;
using Serilog;

namespace nHubLib
{
    /// <summary>
    /// Keeps no link of its own: every device access asks the connection manager for its link at
    /// the time of the call.
    /// </summary>
    public class nHubDevice
    {
        /// <summary>
        /// Flash base as the erase command sees it. Erase adds the image offset to this, while
        /// writing and readback use MemoryMap.FATEnd plus the same offset.
        /// </summary>
        private const int _flashStartAddress = 0x400000;
        /// <summary>
        /// Secondary image slot sits 1 MiB above the flash base, so its erase starts at 0x400000 +
        /// 0x100000 = 0x500000.
        /// </summary>
        private const int _secondaryUpgradeImageOffset = 1024 * 1024;
        /// <summary>
        /// The application image starts 16 KiB into flash, and the bootloader image is written at
        /// offset 0.
        /// </summary>
        private const int _appStartOffset = 16 * 1024;
        /// <summary>
        /// Written into the first four bytes of every control block.
        /// </summary>
        private const uint ControlSignature = 0x19285476;
        private readonly IConnectionManager _connectionManager;
        /// <summary>
        /// Read through on each access, so product type, build number and tags reflect the
        /// manager's current value.
        /// </summary>
        private DeviceInformation DeviceInfo => _connectionManager.DeviceInformation;
        /// <summary>
        /// Holds one trace reader per port, created on first use by GetTraceReader and reused by
        /// later reads of that port.
        /// </summary>
        private readonly ConcurrentDictionary<PortIndex, ITraceReader> _traceReaders = new();
        public nHubDevice(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));

            // Interval is cold, so each subscriber gets its own timer and does its own full status
            // read on each tick. The first value arrives 500 ms after subscribing.
            PortStatusObservable = System.Reactive.Linq.Observable.Interval(TimeSpan.FromMilliseconds(500)).Select(i => GetAllPortStatus());
        }

        public IObservable<IReadOnlyDictionary<PortIndex, PortStatus>> PortStatusObservable { get; }

        public async Task InstallSecondaryUpgradeImage(FirmwareEntry firmware, bool permanent,
            IProgress<ProgressReport> progress, CancellationToken ct)
        {
            // Takes the image with false as the second argument, as the bootloader upgrade does,
            // while the application upgrade passes true.
            await InstallSecondaryUpgradeImage(firmware.GetImage(DeviceInfo.ProductType, false), permanent, progress, ct);
        }
        private async Task InstallSecondaryUpgradeImage(byte[] firmware, bool permanent, IProgress<ProgressReport> progress, CancellationToken ct)
        {
            // Write and verify finish before the pending flag is set, so a verify error throws
            // before the boot state is touched.
            await UpgradeFirmwareAsync(firmware, _secondaryUpgradeImageOffset, progress, ct);
            // The one-byte payload is 1 for a permanent install and 0 otherwise; the reboot
            // follows immediately.
            SendControlCommand(ControlCommand.McuBootSetPending, 0, [(byte)(permanent ? 0x01 : 0x00)]);
            Reboot();
        }

        public async Task UpgradeApplicationAsync(FirmwareEntry firmware, IProgress<ProgressReport> progress, CancellationToken ct)
        {
            await UpgradeFirmwareAsync(firmware.GetImage(DeviceInfo.ProductType, true), _appStartOffset, progress, ct);
            // The jump is sent only after the readback comparison has passed.
            SwitchToApplication();
        }

        public void ConfirmFirmwareUpdate()
        {
            // Uses the 16-byte control form with zero address and length.
            SendControlCommand(ControlCommand.McuBootSetConfirmed, 0, 0);
        }

        public Task UpgradeBootloaderAsync(FirmwareEntry firmware, IProgress<ProgressReport> progress)
        {
            var image = firmware.GetImage(DeviceInfo.ProductType, false);
            // Goes to offset 0 and cannot be cancelled, and no reboot or jump follows.
            return UpgradeFirmwareAsync(image, 0, progress, CancellationToken.None);
        }


        /// <summary>
        /// Progress runs 0 while erasing, 0–80 while writing, 90 while verifying and 100 when done.
        /// </summary>
        private async Task UpgradeFirmwareAsync(byte[] firmware, int startOffset, IProgress<ProgressReport> progress, CancellationToken ct)
        {
            ReportProgress(progress, 0, "Erasing old firmware");
            // The erase length equals the image length, measured from the flash base plus the
            // image offset.
            SendControlCommand(ControlCommand.FlashErase, _flashStartAddress + startOffset, firmware.Length);

            await WriteFirmwareAsync(firmware, OffsetAddress(MemoryMap.FATEnd, startOffset), progress, ct);

            ReportProgress(progress, 90, "Verifying firmware");
            // The whole image is read back in one call, and cancellation is checked only during
            // the byte-by-byte comparison.
            var readback = ReadFromDevice(OffsetAddress(MemoryMap.FATEnd, startOffset), firmware.Length);
            for (var i = 0; i < firmware.Length; i++)
            {
                ct.ThrowIfCancellationRequested();
                if (readback[i] != firmware[i])
                {
                    // The reported address is the flash offset, not the image index: byte 0x10 of
                    // an application image is reported as 0x4010.
                    throw new ValidationException($"Application verify error at 0x{i + startOffset:x} - read 0x{readback[i]:x}, expected 0x{firmware[i]:x}");
                }
            }

            ReportProgress(progress, 100, "Firmware update completed");
        }

        public void SwitchToApplication()
        {
            SendControlCommand(ControlCommand.JumpToApplication, 0, 0);
        }

        public void SwitchToBootloader()
        {
            Reboot();
        }

        public void Reboot()
        {
            SendControlCommand(ControlCommand.Reboot, 0, 0);
        }

        public void WriteFRAM(int offset, byte[] data)
        {
            WriteToDevice(OffsetAddress(MemoryMap.FRAMStart, offset), data);
        }

        public byte[] ReadFRAM(int offset, int length)
        {
            return ReadFromDevice(OffsetAddress(MemoryMap.FRAMStart, offset), length);
        }

        public void WriteSerialFlash(int offset, byte[] data)
        {
            WriteToDevice(OffsetAddress(MemoryMap.SerialFlashStart, offset), data);
        }

        public byte[] ReadSerialFlash(int offset, int length)
        {
            return ReadFromDevice(OffsetAddress(MemoryMap.SerialFlashStart, offset), length);
        }

        public void WriteNFCEEPROM(int offset, byte[] data)
        {
            WriteToDevice(OffsetAddress(MemoryMap.NFCEepromStart, offset), data);
        }

        public byte[] ReadNFCEEPROM(int offset, int length)
        {
            return ReadFromDevice(OffsetAddress(MemoryMap.NFCEepromStart, offset), length);
        }

        /// <summary>
        /// Adds the caller's offset to the numeric value of the map entry as is; no bounds are
        /// checked here.
        /// </summary>
        private static int OffsetAddress(MemoryMap mapBlock, int offset) => (int)mapBlock + offset;

        private Task WriteFirmwareAsync(byte[] firmware, int startAddress, IProgress<ProgressReport> progress, CancellationToken ct)
        {
            // Writes in 8192-byte chunks, with the last one shorter. A 20000-byte image goes as
            // 8192, 8192 and 3616 bytes.
            for (var offset = 0; offset < firmware.Length; offset += 8192)
            {
                ct.ThrowIfCancellationRequested();
                var len = Math.Min(8192, firmware.Length - offset);
                var bytes = new byte[len];
                Array.Copy(firmware, offset, bytes, 0, bytes.Length);
                WriteToDevice(startAddress + offset, bytes);
                // Progress uses the chunk's start offset, so the 20000-byte example reports 0, 32
                // and 65, and this loop never reports 80 itself.
                ReportProgress(progress, 80 * offset / firmware.Length, "Writing Firmware");
            }

            // All writes happen synchronously before this already-completed task is returned.
            return Task.CompletedTask;
        }
      
        private static void ReportProgress(IProgress<ProgressReport> progress, int percentage, string text)
        {
            // A null progress sink is allowed and simply skipped.
            progress?.Report(new ProgressReport(percentage, text));
        }

        /// <summary>
        /// The 16-byte block holds signature, command, start address and length, four bytes each,
        /// in BitConverter's platform byte order.
        /// </summary>
        private void SendControlCommand(ControlCommand command, int startAddress, int length)
        {
            var control = new byte[16];
            BitConverter.GetBytes(ControlSignature).CopyTo(control, 0);
            BitConverter.GetBytes((uint)command).CopyTo(control, 4);
            BitConverter.GetBytes(startAddress).CopyTo(control, 8);
            BitConverter.GetBytes(length).CopyTo(control, 12);
            WriteToDevice(OffsetAddress(MemoryMap.SystemControlAndStatus, 0), control);
        }

        /// <summary>
        /// The 512-byte variant carries a payload from byte 16, and its length field is the payload
        /// length. The payload can be at most 496 bytes, and a longer span makes CopyTo throw.
        /// </summary>
        private void SendControlCommand(ControlCommand command, uint startAddress, ReadOnlySpan<byte> additionalData)
        {
            var control = new byte[512];
            BitConverter.GetBytes(ControlSignature).CopyTo(control, 0);
            BitConverter.GetBytes((uint)command).CopyTo(control, 4);
            BitConverter.GetBytes(startAddress).CopyTo(control, 8);
            BitConverter.GetBytes(additionalData.Length).CopyTo(control, 12);
            additionalData.CopyTo(control.AsSpan(16));

            WriteToDevice(OffsetAddress(MemoryMap.SystemControlAndStatus, 0), control);
        }

        private void WriteToDevice(int startAddress, byte[] data)
        {
            // I/O and socket errors are reported to the manager and then rethrown unchanged.
            try
            {
                _connectionManager.GetLink().Write(startAddress, data);
            }
            catch (System.IO.IOException)
            {
                _connectionManager.ReportIoException();
                throw;
            }
            catch (System.Net.Sockets.SocketException)
            {
                _connectionManager.ReportIoException();
                throw;
            }

        }

        /// <summary>
        /// Unlike writes, a socket error or a disposed link returns a zero-filled buffer of the
        /// requested length. Only IOException propagates to the caller.
        /// </summary>
        private byte[] ReadFromDevice(int startAddress, int length)
        {
            try
            {
                return _connectionManager.GetLink().Read(startAddress, length);
            }
            catch (System.IO.IOException)
            {
                _connectionManager.ReportIoException();
                throw;
            }
            catch (System.Net.Sockets.SocketException)
            {
                _connectionManager.ReportIoException();
                return new byte[length];
            }
            catch (ObjectDisposedException)
            {
                return new byte[length];
            }
        }

        public SystemInfo GetSystemInfo()
        {
            // System info is the first 512 bytes of the same page that control commands are
            // written to.
            var data = ReadFromDevice(OffsetAddress(MemoryMap.SystemControlAndStatus, 0), 512);
            return new SystemInfo(data);
        }

        public PortStatus GetPortStatus(PortIndex portIndex)
        {
            // Each port has a 512-byte status page, indexed by its PortIndex value.
            var data = ReadFromDevice(OffsetAddress(MemoryMap.PortStatusStart, (int)portIndex * 512), 512);
            var status = HwHelp.ByteArrayToStruct<PortStatus>(data);

            // This might be older nHub
            if (DeviceInfo.BuildNumber < 120)
            {
                status.actualBaudRate = 0;
                status.physicallyPresent = false;
            }
            
            return status;
        }

        public IReadOnlyDictionary<PortIndex, PortStatus> GetAllPortStatus()
        {
            var ports = PortUtilities.AllNHubPorts;
            var minPortIndex = ports.Min();
            // Every page from the lowest to the highest port index is read in one block. If the
            // indices ran from 2 to 5, portCount would be 4 and 2048 bytes would be read starting
            // at page 2.
            var portCount = 1 + (int)ports.Max() - (int)minPortIndex;

            // With a NullDeviceLink the default map is returned without touching the device.
            if (_connectionManager.GetLink() is NullDeviceLink)
            {
                return EmptyPortStatus;
            }

            var status = new Dictionary<PortIndex, PortStatus>();

            try
            {
                var data = ReadFromDevice(OffsetAddress(MemoryMap.PortStatusStart, (int)minPortIndex * 512), 512 * portCount);

                foreach (var port in ports)
                {
                    // Each port's page is found relative to the first page read, not to the start
                    // of the status region.
                    var portStatus = HwHelp.ByteArrayToStruct<PortStatus>(data, 512 * ((int)port - (int)minPortIndex));
                    // NFC devices get presence from a fixed port list, ignoring what the device
                    // reported. Older builds get a wider list that includes GnssIn only on
                    // nHubMini.
                    if (DeviceInfo.IsNfc)
                    {
                        portStatus.physicallyPresent = port is PortIndex.MiniIn or PortIndex.MiniOutTx
                            or PortIndex.Nmea2000In or PortIndex.Nmea2000Out or PortIndex.GnssIn;
                    }
                    else if (DeviceInfo.BuildNumber < 120)
                    {
                        portStatus.physicallyPresent = port is PortIndex.In1 or PortIndex.In2
                            or PortIndex.In3 or PortIndex.In4
                            or PortIndex.In5 or PortIndex.In6
                            or PortIndex.Out1 or PortIndex.Out2
                            or PortIndex.Out3 or PortIndex.Out4
                            or PortIndex.Out5 or PortIndex.Out6
                            or PortIndex.Nmea2000In or PortIndex.Nmea2000Out
                            or PortIndex.EthernetIn or PortIndex.EthernetOut
                            || port == PortIndex.GnssIn && DeviceInfo.ProductType == ProductType.nHubMini;
                    }

                    // Don't consider NMEA Tx independently
                    if (port == PortIndex.Nmea2000Out)
                    {
                        // Requires Nmea2000In to be stored already, so AllNHubPorts must list it
                        // before Nmea2000Out; otherwise the indexer throws KeyNotFoundException.
                        portStatus.physicallyPresent = status[PortIndex.Nmea2000In].physicallyPresent;
                    }

                    status[port] = portStatus;
                }
            }
            catch (System.IO.IOException)
            {
                // Only IOException reaches here; socket errors come back from ReadFromDevice as
                // zero-filled data and are parsed.
                return EmptyPortStatus;
            }

            return status;
        }

        public void WriteConfiguration(SystemConfiguration configuration)
        {
            var link = _connectionManager.GetLink();

            // Rejects a configuration built for another application tag before anything is
            // written.
            if (configuration.ApplicationTag != DeviceInfo.ApplicationTag)
            {
                throw new InvalidOperationException($"Configuration does not have correct application tag (config: {configuration.ApplicationTag}, device {DeviceInfo.ApplicationTag}");
            }

            var configMem = BuildConfigurationMemory(configuration);

            // The order is write, read back and compare, then reload. A mismatch throws before the
            // reload command is sent.
            WriteToDevice(OffsetAddress(MemoryMap.SystemConfigurationStart, 0), configMem);

            try
            {
                VerifyConfiguration(configMem);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException("Configuration verification failed", e);
            }

            SendControlCommand(ControlCommand.ReloadConfiguration, 0, 0);
        }

        private void VerifyConfiguration(byte[] configMem)
        {
            var readback = ReadFromDevice(OffsetAddress(MemoryMap.SystemConfigurationStart, 0), configMem.Length);
            if (!readback.SequenceEqual(configMem))
            {
                throw new InvalidOperationException("Configuration readback verification failed");
            }
        }

        private static byte[] BuildConfigurationMemory(SystemConfiguration configuration)
        {
            var data = configuration.Serialize();

            // Builds a fixed 4 KiB block: the "nH" tag, a 2-byte length, the data from offset 4,
            // and zeros after it. A payload over 4092 bytes makes CopyTo throw.
            var configMem = new byte[0x1000];
            "nH"u8.CopyTo(configMem);
            var dataLength = BitConverter.GetBytes((ushort)data.Length);
            dataLength.CopyTo(configMem, 2);
            data.CopyTo(configMem, 4);

            return configMem;
        }

        public bool EchoTest()
        {
            var random = new Random();
            var data = new byte[512];
            // Random contents make a stale echo page unlikely to match by chance.
            random.NextBytes(data);

            WriteToDevice(OffsetAddress(MemoryMap.EchoPageStart, 0), data);
            var readback = ReadFromDevice(OffsetAddress(MemoryMap.EchoPageStart, 0), data.Length);

            // A socket error during the read yields zeros, so the test returns false instead of
            // throwing.
            return data.SequenceEqual(readback);
        }

        public byte[] ReadEchoBuffer()
        {
            return ReadFromDevice(OffsetAddress(MemoryMap.EchoPageStart, 0), 512);
        }

        public SystemConfiguration ReadConfiguration()
        {
            try
            {
                var readback = ReadFromDevice(OffsetAddress(MemoryMap.SystemConfigurationStart, 0), 0x1000);
                var tag = System.Text.Encoding.ASCII.GetString(readback, 0, 2);
                var length = BitConverter.ToUInt16(readback, 2);

                // Any block without the "nH" tag, or with a stated length over 0x1000, yields a
                // default configuration instead of an exception.
                if (tag != "nH" || length > 0x1000)
                {
                    return new SystemConfiguration();
                }
                return SystemConfiguration.Deserialize(readback, 4, length);
            }
            catch (System.IO.IOException)
            {
                return new SystemConfiguration();
            }
        }

        public void ClearTraceBuffer(PortIndex index)
        {
            // Reading first pulls whatever is pending on the device into the reader, so Clear
            // discards that data too.
            ReadTrace(index);
            GetTraceReader(index).Clear();
        }

        public IEnumerable<ITraceRecord> ReadTrace(PortIndex index)
        {
            var traceReader = GetTraceReader(index);

            try
            {
                // Trace pages are 0x1000 apart per port index, but each poll reads only 512 bytes.
                var bytesRead = ReadFromDevice(OffsetAddress(MemoryMap.PortTraceStart, (int)index * 0x1000), 512);
                traceReader.AddNewData(bytesRead);
            }
            catch (System.IO.IOException)
            {
                // timeout intentionally ignored
            }
            catch (System.TimeoutException)
            {
                // timeout intentionally ignored
            }
            // GetRecords is still called after a swallowed I/O or timeout error.
            return traceReader.GetRecords();
        }

        private ITraceReader GetTraceReader(PortIndex index)
        {
            // NMEA 2000 ports get an N2K reader and all other ports a text reader; the first
            // reader stored for a port is the one returned afterwards.
            if (PortUtilities.IsNmea2000(index))
            {
                return _traceReaders.GetOrAdd(index, new N2KTraceReader());
            }

            return _traceReaders.GetOrAdd(index, new TextTraceReader());
        }

        public IObservable<ITraceRecord> ListenToTrace(PortIndex index)
        {
            // NMEA 2000 and Ethernet ports are polled every 10 ms and other ports every 50 ms.
            var portTypeIsNmea = PortUtilities.IsNmea2000(index) || PortUtilities.IsEthernet(index);

            // Clearing once before polling starts means only traffic arriving after subscription
            // is emitted.
            ClearTraceBuffer(index);
            return System.Reactive.Linq.Observable.Interval(TimeSpan.FromMilliseconds(portTypeIsNmea ? 10 : 50))
                .SelectMany(i =>
                            {
                                return ReadTrace(index);
                            });
        }

        public void ClearStatusCounters()
        {
            SendControlCommand(ControlCommand.ClearStatusCounters, 0, 0);
        }

        public void TransmitData(PortIndex index, string txString)
        {
            // Encodes as ASCII, and the encoded bytes are subject to the 496-byte payload limit of
            // the 512-byte control block.
            SendControlCommand(ControlCommand.TransmitData, (uint)index, System.Text.Encoding.ASCII.GetBytes(txString));
        }

        public void TransmitData(PortIndex index, ReadOnlySpan<byte> txData)
        {
            SendControlCommand(ControlCommand.TransmitData, (uint)index, txData);
        }

        public void SetRelays(bool relay1, bool relay2)
        {
            // Sends two bytes, one per relay, each 1 for on and 0 for off.
            var data = new byte[] { (byte)(relay1 ? 1 : 0), (byte)(relay2 ? 1 : 0) };
            SendControlCommand(ControlCommand.SetRelays, 0, data);
        }

        public void TriggerPrint(PortIndex index)
        {
            SendControlCommand(ControlCommand.TriggerPrint, (uint)index, []);
        }

        public byte[] I2CRead(bool externalBus, byte peripheralAddress, ReadOnlySpan<byte> internalAddress, int readLength)
        {
            uint addressTag = peripheralAddress;
            // The peripheral address goes in the low byte, and bit 31 selects the external bus.
            if (externalBus) addressTag |= 0x80000000;

            // The payload is count, internal address bytes, then read length. Address {0x10,0x00}
            // with a read of 4 gives [2, 0x10, 0x00, 4].
            var txData = new byte[internalAddress.Length + 2];
            txData[0] = (byte)internalAddress.Length;
            internalAddress.CopyTo(txData.AsSpan(1));
            txData[internalAddress.Length + 1] = (byte)readLength;
            SendControlCommand(ControlCommand.I2CRead, addressTag, txData);

            // The device's reply is read from the echo page right after the command.
            return ReadFromDevice(OffsetAddress(MemoryMap.EchoPageStart, 0), readLength);
        }

        public void SetAuxOutput(AuxIoBit outputBit, bool on)
        {
            byte[] logic = [(byte)(on ? 1 : 0)];

            SendControlCommand(ControlCommand.AuxIoWrite, (uint)outputBit, logic);
        }

        public byte[] SPIWrite(ReadOnlySpan<byte> txData, int readLength)
        {
            SendControlCommand(ControlCommand.SPIWrite, 0, txData);
            // The SPI reply is likewise read from the echo page after the command is sent.
            return ReadFromDevice(OffsetAddress(MemoryMap.EchoPageStart, 0), readLength);
        }

        public void SetBootFromFlash()
        {
            SendControlCommand(ControlCommand.SetBootFromFlash, 0, 0);
        }

        public ProductionInfo WriteProductionInfo(ProductionInfo info)
        {
            var data = new byte[512];
            // The timestamp is whole seconds since the Unix epoch, cast to uint.
            info.timeStamp = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            var plainInfo = HwHelp.StructToByteArray(info);
            var crc = new Crc32();
            // The CRC covers the serialized struct minus its last four bytes. It is stored in
            // info.crc, the struct is serialized again, and the returned value carries the
            // timestamp and CRC.
            crc.AppendToChecksum(plainInfo, 0, plainInfo.Length - 4);
            info.crc = crc.Value;

            HwHelp.StructToByteArray(info).CopyTo(data, 0);
            WriteToDevice(OffsetAddress(MemoryMap.ProductionInfo, 0), data);
            return info;
        }

        public void WriteCryptoKey(ReadOnlySpan<byte> key)
        {
            if (key.Length != 32)
            {
                throw new ArgumentException("Key must be 32 bytes long", nameof(key));
            }

            var crc = new Crc32();
            crc.AppendToChecksum(key);

            // The layout is total length (40), the 32-byte key, then the key's CRC, all
            // little-endian.
            var data = new byte[key.Length + 8];
            BinaryPrimitives.WriteInt32LittleEndian(data, data.Length);
            key.CopyTo(data.AsSpan(4));
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(4 + key.Length), crc.Value);

            WriteToDevice(OffsetAddress(MemoryMap.CryptoKeys, 0), data);
        }

        public ProductionInfo ReadProductionInfo()
        {
            var data = ReadFromDevice(OffsetAddress(MemoryMap.ProductionInfo, 0), 512);
            return HwHelp.ByteArrayToStruct<ProductionInfo>(data);
        }

        public byte[] ReadDiagnosticPage()
        {
            return ReadFromDevice(OffsetAddress(MemoryMap.DiagnosticPage, 0), 512);
        }

        /// <summary>
        /// Built once with a new PortStatus per port and shared by every fallback return.
        /// </summary>
        private static IReadOnlyDictionary<PortIndex, PortStatus> EmptyPortStatus { get; } =
            PortUtilities.AllNHubPorts.ToDictionary(pt => pt, _ => new PortStatus());
    }
}
