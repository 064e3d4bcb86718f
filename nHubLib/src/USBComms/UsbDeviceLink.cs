/*
 * Gives block access to a removable drive through the raw volume \\.\X:, opened shared for read
 * and write, by calling ReadFile and WriteFile directly. Each transfer carries its own byte offset
 * in a NativeOverlapped, so no file position is shared between calls. Lengths are rounded up to
 * whole 512-byte sectors as in StreamUsbDevice. Failures raise IOException carrying the Win32
 * error code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using nHubLib.DeviceComms;
using Serilog;

namespace nHubLib.USBComms;

public sealed class UsbDeviceLink : IDeviceLink
{
    private readonly SafeFileHandle _handle;
    private const int _sectorSize = 512;

    public UsbDeviceLink(char driveLetter)
    {
        var path = $"\\\\.\\{driveLetter}:";
        _handle = SafeNativeMethods.CreateFile(path, FileAccess.ReadWrite, FileShare.ReadWrite, 0, FileMode.Open, 0x20000000u, IntPtr.Zero);
        if (_handle.IsInvalid)
        {
            throw new IOException("CreateFile Error: " + Marshal.GetLastWin32Error());
        }

        SafeNativeMethods.DeviceIoControl(_handle, 0x90083u, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
    }

    [SupportedOSPlatform("windows")]
    public byte[] Read(int startAddress, int length)
    {
        var data = new byte[length];
        var padded = (length & 0x1FF) == 0 ? data : new byte[PadLengthToSectors(length)];

        // Only OffsetLow is set, so OffsetHigh stays 0 and the address is limited to what an int
        // can hold.
        NativeOverlapped overlapped = new()
        {
            OffsetLow = startAddress
        };
        if (!SafeNativeMethods.ReadFile(_handle, padded, padded.Length, out _, ref overlapped))
        {
            throw new IOException("ReadFile Error: " + Marshal.GetLastWin32Error());
        }

        if (padded != data)
            Array.Copy(padded, 0, data, 0, data.Length);

        return data;
    }

    [SupportedOSPlatform("windows")]
    public void Write(int startAddress, byte[] data)
    {
        if ((data.Length & 0x1FF) != 0)
        {
            // Padding zero-fills the tail of a new array, so a 700-byte write sends 1024 bytes and
            // the caller's array is not modified.
            var padded = new byte[PadLengthToSectors(data.Length)];
            data.CopyTo(padded, 0);
            data = padded;
        }

        NativeOverlapped overlapped = new()
        {
            OffsetLow = startAddress
        };

        if (!SafeNativeMethods.WriteFile(_handle, data, data.Length, out _, ref overlapped))
        {
            throw new IOException("WriteFile Error: " + Marshal.GetLastWin32Error());
        }
    }

    private static int PadLengthToSectors(int length)
    {
        return (length + _sectorSize - 1) / _sectorSize * _sectorSize;
    }

    public void Dispose()
    {
        _handle.Dispose();
    }
}
