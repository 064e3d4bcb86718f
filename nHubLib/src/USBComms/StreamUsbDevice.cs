/*
 * Gives block access to a removable drive by opening the raw volume \\.\X: for exclusive read and
 * write, then wrapping the handle in an asynchronous FileStream. All three transfer methods move
 * the shared stream position to the requested address before each transfer. They also round
 * lengths up to whole 512-byte sectors, so callers may pass any length.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using nHubLib.DeviceComms;
using nHubLib.Utilities;

namespace nHubLib.USBComms;

public sealed class StreamUsbDevice : IDeviceLink
{
    private readonly FileStream _stream;
    private const int _sectorSize = 512;

    public StreamUsbDevice(char driveLetter)
    {
        var path = $"\\\\.\\{driveLetter}:";
        var handle = SafeNativeMethods.CreateFile(path, FileAccess.ReadWrite, FileShare.None, 0, FileMode.Open, 0x60000000u, IntPtr.Zero);
        if (handle.IsInvalid)
        {
            throw new IOException("CreateFile Error: " + Marshal.GetLastWin32Error());
        }

        SafeNativeMethods.DeviceIoControl(handle, 0x90083u, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
        SafeNativeMethods.SetFilePointer(handle, 16777216, IntPtr.Zero, SafeNativeMethods.MoveMethod.Begin);
        _stream = new FileStream(handle, FileAccess.ReadWrite, _sectorSize, true);
    }

    public byte[] Read(int startAddress, int length)
    {
        var data = new byte[length];
        // A length that is already a multiple of 512 reads straight into the result. Otherwise, a
        // read of 700 bytes fills a 1024-byte buffer and only the first 700 bytes are copied out.
        var padded = (length & 0x1FF) == 0 ? data : new byte[PadLengthToSectors(length)];

        _stream.Position = startAddress;
        _stream.ReadExactly(padded, 0, padded.Length);
        if (padded != data)
            Array.Copy(padded, 0, data, 0, data.Length);

        return data;
    }

    public void Write(int startAddress, byte[] data)
    {
        if ((data.Length & 0x1FF) != 0)
        {
            // Short data is zero-filled up to the sector boundary: 100 bytes write a full 512-byte
            // sector whose last 412 bytes are zero, and the caller's array is left unchanged.
            var padded = new byte[PadLengthToSectors(data.Length)];
            data.CopyTo(padded, 0);
            data = padded;
        }

        _stream.Position = startAddress;
        _stream.Write(data, 0, data.Length);
        _stream.Flush();
    }

    public async Task WriteAsync(int startAddress, byte[] data)
    {
        if ((data.Length & 0x1FF) != 0)
        {
            var padded = new byte[PadLengthToSectors(data.Length)];
            data.CopyTo(padded, 0);
            data = padded;
        }

        _stream.Position = startAddress;
        await _stream.WriteAsync(data);
        await _stream.FlushAsync();
    }

    private static int PadLengthToSectors(int length)
    {
        return (length + _sectorSize - 1) / _sectorSize * _sectorSize;
    }

    public void Dispose()
    {
        _stream.Dispose();
    }
}
