/*
 * Opens a drive letter as a raw Windows volume and reads or writes byte ranges at given offsets on
 * it. The constructor opens the handle with unbuffered access and asks for access to the whole
 * device. Read and Write round every transfer length up to whole 512-byte sectors, because
 * unbuffered I/O only accepts sector-sized lengths. Dispose releases the shared handle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

namespace nHubLib.USBComms
{
    public sealed class UsbDevice : DeviceComms.IDeviceLink, IDisposable
    {
        private readonly SafeFileHandle _handle;
        private const int _sectorSize = 512;
        private const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
        private const uint FSCTL_ALLOW_EXTENDED_DASD_IO = 0x00090083;

        public UsbDevice(char driveLetter)
        {
            string filename = $"\\\\.\\{driveLetter}:";
            _handle = SafeNativeMethods.CreateFile(filename, FileAccess.ReadWrite, FileShare.ReadWrite, 0, FileMode.Open, FILE_FLAG_NO_BUFFERING, IntPtr.Zero);
            if (_handle.IsInvalid)
                throw new IOException($"CreateFile Error: {Marshal.GetLastWin32Error()}");

            // Asks the volume to permit I/O across the whole device, including sectors past the
            // size the file system reports; the call's result is not checked.
            SafeNativeMethods.DeviceIoControl(_handle, FSCTL_ALLOW_EXTENDED_DASD_IO, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
        }

        [SupportedOSPlatform("windows")]
        public byte[] Read(int startAddress, int length)
        {
            byte[] final = new byte[length];
            // A length that is not a multiple of 512 is read into a larger padded buffer and cut
            // back; for example, 600 reads 1024 bytes and keeps the first 600. Exact multiples are
            // read straight into the result.
            byte[] buffer = (length & 511) != 0 ? new byte[PadLengthToSectors(length)] : final;

            NativeOverlapped overlap = default;
            // Only the low 32 bits of the offset are set, so OffsetHigh stays 0.
            overlap.OffsetLow = startAddress;

            if (!SafeNativeMethods.ReadFile(_handle, buffer, buffer.Length, out _, ref overlap))
                throw new IOException($"ReadFile Error: {Marshal.GetLastWin32Error()}");

            if (buffer != final)
                Array.Copy(buffer, 0, final, 0, final.Length);

            return final;
        }

        [SupportedOSPlatform("windows")]
        public void Write(int startAddress, byte[] data)
        {
            // Padding bytes are zero and are written too, so writing 100 bytes also overwrites the
            // other 412 bytes of that sector.
            if ((data.Length & 511) != 0)
            {
                byte[] newData = new byte[PadLengthToSectors(data.Length)];
                data.CopyTo(newData, 0);
                data = newData;
            }

            NativeOverlapped overlap = default;
            overlap.OffsetLow = startAddress;

            if (!SafeNativeMethods.WriteFile(_handle, data, data.Length, out _, ref overlap))
                throw new IOException($"WriteFile Error: {Marshal.GetLastWin32Error()}");

        }

        private static int PadLengthToSectors(int length)
        {
            // Example: 513 gives ceil(1.002) = 2 sectors, so 1024; 512 stays 512.
            return ((int)Math.Ceiling((decimal)length / _sectorSize)) * _sectorSize;
        }

        public void Dispose()
        {
            _handle.Dispose();
        }
    }
}
