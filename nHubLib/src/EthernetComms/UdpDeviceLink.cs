/*
 * Reads and writes hub memory over UDP port 5768 in 512-byte sectors. Each request starts with a
 * 16-byte header of signature, command, address and length; reads send a bare header and writes
 * append one sector of data. Every sector exchange runs under one lock and is retried up to three
 * times on timeout, and a reply is accepted only if its header echoes the signature, the requested
 * address and a 512-byte length. The static helpers let NetworkDeviceFinder reuse the request
 * format and reply checks for broadcast discovery.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nHubLib.DeviceComms;
using nHubLib.Utilities;

namespace nHubLib.EthernetComms
{
    public class UdpDeviceLink : IDeviceLink
    {
        private enum CommandType
        {
            Read = 1,
            Write = 2,
        }

        private const int _sectorSize = 512;
        /// <summary>
        /// Sent in every request header and required back in every reply.
        /// </summary>
        private const uint RequestSignature = 0x13572468;
        private readonly UdpClient _client;
        /// <summary>
        /// Serializes sector exchanges so concurrent callers can't receive each other's replies.
        /// </summary>
        private readonly object _accessLock = new object();

        public UdpDeviceLink(IPAddress nHubAddress)
        {
            _client = new UdpClient { EnableBroadcast = true };
            // Connecting fixes the remote endpoint, so Send needs no address and the socket only
            // accepts datagrams from the hub.
            _client.Connect(new IPEndPoint(nHubAddress, 5768));
        }

        public void Dispose()
        {
            _client.Dispose();
            GC.SuppressFinalize(this);
        }

        public byte[] Read(int startAddress, int length)
        {
            var result = new byte[length];
            // Walks the range one sector per request, e.g. length 700 reads sectors at start and
            // start+512, copying 512 then 188 bytes.
            for (int bytesRemaining = length, addr = startAddress; bytesRemaining > 0;)
            {
                var subLength = Math.Min(bytesRemaining, _sectorSize);
                // Every request asks for a full sector at addr, even when fewer bytes are needed.
                var packet = ReadSector(addr);
                // Slice throws if a reply carries fewer than subLength bytes after its header.
                packet.Slice(0, subLength).CopyTo(((Span<byte>)result).Slice(addr - startAddress, subLength));
                bytesRemaining -= subLength;
                addr += subLength;
            }

            return result;
        }

        private static int PadLengthToSectors(int length)
        {
            // Rounds up to a sector multiple: 1 gives 512, 512 stays 512, 513 gives 1024, 0 stays
            // 0.
            return (length + _sectorSize - 1) / _sectorSize * _sectorSize;
        }

        public void Write(int startAddress, byte[] data)
        {
            // Subtraction binds tighter than &, so this is data.Length & 511, which works as a
            // remainder test because 512 is a power of two.
            if ((data.Length & _sectorSize - 1) != 0)
            {
                // Zero-pads to whole sectors, e.g. 600 bytes become 1024 with 424 zero bytes after
                // the data.
                var pad = new byte[PadLengthToSectors(data.Length)];
                data.CopyTo(pad, 0);
                data = pad;
            }

            // Empty data sends nothing.
            for (var i = 0; i < data.Length; i += _sectorSize)
            {
                WriteSector(startAddress + i, data.AsSpan(i, _sectorSize));
            }
        }

        private ReadOnlySpan<byte> ReadSector(int startAddress)
        {
            lock (_accessLock)
            {
                // Each attempt resends the request, and the third timeout is rethrown to the
                // caller; a DeviceLinkException is not retried.
                for (var tries = 0; tries < 3; tries++)
                {
                    try
                    {
                        _client.Send(BuildRequestHeader(CommandType.Read, startAddress, _sectorSize));
                        return WaitForResponse(startAddress);
                    }
                    catch (TimeoutException)
                    {
                        if (tries == 2)
                        {
                            throw;
                        }
                    }
                }

                throw new TimeoutException("Too many retries");
            }
        }

        private void WriteSector(int startAddress, ReadOnlySpan<byte> data)
        {
            lock (_accessLock)
            {
                var header = BuildRequestHeader(CommandType.Write, startAddress, data.Length);
                // Header and sector go out as one datagram of 16 plus 512 bytes.
                var packet = new byte[header.Length + data.Length];
                header.CopyTo(packet.AsSpan());
                data.CopyTo(packet.AsSpan(header.Length));

                for (var tries = 0; tries < 3; tries++)
                {
                    try
                    {
                        _client.Send(packet);
                        // A write counts as acknowledged when a reply echoes its address; the
                        // reply's data is ignored.
                        WaitForResponse(startAddress);
                        return;
                    }
                    catch (TimeoutException)
                    {
                        if (tries == 2)
                        {
                            throw;
                        }
                    }
                }

                throw new TimeoutException("Too many retries");
            }
        }

        private ReadOnlySpan<byte> WaitForResponse(int startAddress)
        {
            // The 2500 ms receive timeout bounds each attempt before ReadSector or WriteSector
            // retries.
            _client.Client.ReceiveTimeout = 2500;
            return WaitForResponse(_client, startAddress, out _);
        }

        internal static ReadOnlySpan<byte> WaitForResponse(UdpClient client, int startAddress, out IPEndPoint remoteEndpoint)
        {
            byte[] response;
            try
            {
                remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
                // Receive fills remoteEndpoint with the sender's address, which discovery uses to
                // identify each hub.
                response = client.Receive(ref remoteEndpoint);
                // Replies shorter than the 16-byte header are rejected before the header is
                // parsed.
                if (response.Length < Marshal.SizeOf<RequestHeader>())
                {
                    throw new DeviceLinkException("No header in packet");
                }
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                // Only a socket timeout becomes TimeoutException, which callers treat as a retry
                // or as the end of discovery; other socket errors pass through.
                throw new TimeoutException("No response from device");
            }

            var header = HwHelp.ByteArrayToStruct<RequestHeader>(response);
            if (header.Signature != RequestSignature)
            {
                throw new DeviceLinkException($"Bad response signature 0x{header.Signature:x8}");
            }

            // Rejects a reply for any other address than the one just requested.
            if (header.Address != startAddress)
            {
                throw new DeviceLinkException($"Bad response address 0x{header.Address:x8} vs 0x{startAddress:x8}");
            }

            // Replies must declare exactly 512 bytes, for reads and writes alike.
            if (header.Length != _sectorSize)
            {
                throw new DeviceLinkException($"Bad response length {header.Length} vs {_sectorSize}");
            }

            // Returns the bytes after the 16-byte header as the sector payload.
            return response.AsSpan(Marshal.SizeOf<RequestHeader>());
        }

        /// <summary>
        /// Sequential layout of four uints gives the 16-byte header used by both requests and
        /// replies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RequestHeader
        {
            public uint Signature;
            public uint Command;
            public uint Address;
            public uint Length;
        }

        private static ReadOnlySpan<byte> BuildRequestHeader(CommandType command, int address, int length)
        {
            var data = new RequestHeader { Signature = RequestSignature, Command = (uint)command, Address = (uint)address, Length = (uint)length };
            return HwHelp.StructToByteArray(data);
        }

        public static ReadOnlySpan<byte> BuildReadRequest(int address, int length)
        {
            return BuildRequestHeader(CommandType.Read, address, length);
        }
    }
}
