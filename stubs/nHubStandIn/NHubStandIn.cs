// Stand-in for the nHub device, which these machines lack. It listens on UDP port 5768 of one
// loopback address and answers UdpDeviceLink's read and write requests (16-byte header, 512-byte
// sectors) as the hub's memory map (nHubLib/src/MemoryMap.cs) does: plain memory, the status
// and control block, per-port status and per-port trace, with its ports wired as the production
// test fixture wires them. Start it with
//   dotnet run --project stubs/nHubStandIn -- [address] [application tag] [product type] [build]
// (defaults 127.0.0.1 MUX_BUFFER nHubC 120); tests create NHubStandIn in-process instead.

using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using nHubLib;
using nHubLib.DeviceComms;

namespace nHubStandIn;

public sealed class NHubStandIn : IDisposable
{
    public const int UdpPort = 5768;
    private const uint RequestSignature = 0x13572468;
    private const uint ControlSignature = 0x19285476;
    private const int SectorSize = 512;
    private const int TraceHeaderLength = 8;
    private const int N2kFrameLength = 16;

    /// <summary>
    /// FlashErase names the MCU's own flash address (flash starts at 0x400000 there, as
    /// nHubDevice._flashStartAddress says); the memory map shows the same flash at FlashStart.
    /// </summary>
    private const int McuFlashStart = 0x400000;

    /// <summary>
    /// Each port's trace keeps what fits in its 0x1000-byte window after the header. A fetch hands
    /// over at most one sector's worth, oldest first.
    /// </summary>
    private const int TraceCapacity = 0x1000 - TraceHeaderLength;

    /// <summary>PCB revision in tenths, reported in the low half of hardwareVersion.</summary>
    private const int PcbRevision = 20;

    private readonly UdpClient _socket;
    private readonly object _lock = new();
    private readonly Dictionary<int, byte[]> _memory = new();
    private readonly Dictionary<PortIndex, PortState> _ports;
    private readonly HashSet<PortIndex> _presentPorts;
    private readonly byte[] _macAddress;
    private Thread? _thread;
    private volatile bool _disposed;
    private bool _relay1, _relay2;

    public NHubStandIn(IPAddress address, string applicationTag = "MUX_BUFFER", ProductType productType = ProductType.nHubC, int buildNumber = 120)
    {
        Address = address;
        ApplicationTag = applicationTag;
        ProductType = productType;
        BuildNumber = buildNumber;
        // A locally administered MAC made from the IPv4 address, so every instance has its own.
        _macAddress = [0x02, 0x00, .. address.GetAddressBytes()];
        _ports = Enum.GetValues<PortIndex>().Where(port => port != PortIndex.Invalid)
                     .ToDictionary(port => port, port => new PortState(port));
        _presentPorts = productType == ProductType.nHubMini
            ? [PortIndex.MiniIn, PortIndex.MiniOutRx, PortIndex.MiniOutTx, PortIndex.MiniUart01Rx, PortIndex.MiniUart01Tx,
               PortIndex.MiniUart23Rx, PortIndex.MiniUart23Tx, PortIndex.MiniUart45Rx, PortIndex.MiniUart45Tx,
               PortIndex.Nmea2000In, PortIndex.Nmea2000Out, PortIndex.EthernetIn, PortIndex.EthernetOut, PortIndex.GnssIn]
            : [PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6,
               PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5, PortIndex.Out6,
               PortIndex.Nmea2000In, PortIndex.Nmea2000Out, PortIndex.EthernetIn, PortIndex.EthernetOut];
        _socket = new UdpClient(new IPEndPoint(address, UdpPort));
    }

    public IPAddress Address { get; }
    public string ApplicationTag { get; }
    public ProductType ProductType { get; }
    public int BuildNumber { get; }

    /// <summary>
    /// The production fixture's loopback cables: each output's bytes come back on this input
    /// (Out n to In n, the Mini UARTs crossed as SelfTester pairs them, NMEA 2000 out to in).
    /// Removing an entry unplugs that cable.
    /// </summary>
    public Dictionary<PortIndex, PortIndex> Wiring { get; } = new()
    {
        [PortIndex.Out1] = PortIndex.In1, [PortIndex.Out2] = PortIndex.In2, [PortIndex.Out3] = PortIndex.In3,
        [PortIndex.Out4] = PortIndex.In4, [PortIndex.Out5] = PortIndex.In5, [PortIndex.Out6] = PortIndex.In6,
        [PortIndex.MiniOutTx] = PortIndex.MiniIn,
        [PortIndex.MiniUart23Tx] = PortIndex.MiniUart01Rx,
        [PortIndex.MiniUart01Tx] = PortIndex.MiniUart23Rx,
        [PortIndex.MiniUart45Tx] = PortIndex.MiniUart45Rx,
        [PortIndex.Nmea2000Out] = PortIndex.Nmea2000In,
    };

    public void Start()
    {
        _thread = new Thread(Serve) { IsBackground = true, Name = $"nHub stand-in {Address}" };
        _thread.Start();
    }

    public void Dispose()
    {
        _disposed = true;
        _socket.Dispose();
        _thread?.Join();
    }

    private void Serve()
    {
        while (!_disposed)
        {
            try
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var request = _socket.Receive(ref remote);
                var reply = Answer(request);
                if (reply != null)
                {
                    _socket.Send(reply, reply.Length, remote);
                }
            }
            catch (SocketException) when (!_disposed)
            {
                // A client that went away; keep serving the others.
            }
            catch (Exception) when (_disposed)
            {
                return;
            }
        }
    }

    /// <summary>
    /// A request is signature, command (1 read, 2 write), address and length, then the written
    /// sector. The reply repeats the header claiming a full sector; a read's reply carries it.
    /// Anything else is not a request and gets no reply.
    /// </summary>
    private byte[]? Answer(byte[] request)
    {
        if (request.Length < 16 || BitConverter.ToUInt32(request, 0) != RequestSignature)
        {
            return null;
        }

        var command = BitConverter.ToUInt32(request, 4);
        var address = BitConverter.ToInt32(request, 8);
        var reply = new byte[16 + (command == 1 ? SectorSize : 0)];
        request.AsSpan(0, 12).CopyTo(reply);
        BitConverter.TryWriteBytes(reply.AsSpan(12), SectorSize);
        lock (_lock)
        {
            switch (command)
            {
                case 1:
                    ReadSector(address, reply.AsSpan(16));
                    return reply;
                case 2:
                    WriteSector(address, request.AsSpan(16));
                    return reply;
                default:
                    return null;
            }
        }
    }

    private void ReadSector(int address, Span<byte> sector)
    {
        if (address == (int)MemoryMap.SystemControlAndStatus)
        {
            MarshalInto(BuildStatus(), sector);
        }
        else if (address is >= (int)MemoryMap.PortStatusStart and < (int)MemoryMap.PortStatusEnd)
        {
            if (_ports.TryGetValue((PortIndex)((address - (int)MemoryMap.PortStatusStart) / SectorSize), out var state))
            {
                MarshalInto(new PortStatus
                {
                    bytesTransferred = state.Bytes,
                    linesTransferred = state.Lines,
                    isActive = state.Bytes > 0,
                    physicallyPresent = _presentPorts.Contains(state.Port),
                }, sector);
            }
        }
        else if (address is >= (int)MemoryMap.PortTraceStart and < (int)MemoryMap.PortTraceEnd)
        {
            var offset = address - (int)MemoryMap.PortTraceStart;
            if (offset % 0x1000 == 0 && _ports.TryGetValue((PortIndex)(offset / 0x1000), out var state))
            {
                state.Fetch(sector);
            }
        }
        else
        {
            ReadMemory(address, sector);
        }
    }

    private void WriteSector(int address, ReadOnlySpan<byte> data)
    {
        if (address == (int)MemoryMap.SystemControlAndStatus)
        {
            Control(data);
        }
        else if (address is < (int)MemoryMap.PortStatusStart or >= (int)MemoryMap.PortTraceEnd)
        {
            // Port status and trace are the hub's own; everything else keeps what is written.
            WriteMemory(address, data);
        }
    }

    /// <summary>
    /// The control block: signature, command, start address, length, then (for the commands that
    /// carry data) length bytes of data from byte 16.
    /// </summary>
    private void Control(ReadOnlySpan<byte> block)
    {
        if (block.Length < 16 || BitConverter.ToUInt32(block) != ControlSignature)
        {
            return;
        }

        var command = (ControlCommand)BitConverter.ToUInt32(block[4..]);
        var start = BitConverter.ToInt32(block[8..]);
        var length = BitConverter.ToInt32(block[12..]);
        var data = block.Slice(16, Math.Clamp(length, 0, block.Length - 16));
        switch (command)
        {
            case ControlCommand.FlashErase:
                var erased = new byte[length];
                Array.Fill(erased, (byte)0xFF);
                WriteMemory((int)MemoryMap.FlashStart + start - McuFlashStart, erased);
                break;
            case ControlCommand.ClearStatusCounters:
                foreach (var state in _ports.Values)
                {
                    state.Bytes = 0;
                    state.Lines = 0;
                }
                break;
            case ControlCommand.TransmitData:
                // On an output the bytes leave the hub and come back on the input cabled to it;
                // on an input they arrive as if received there.
                if (_ports.TryGetValue((PortIndex)start, out var port))
                {
                    port.Pass(data);
                    if (Wiring.TryGetValue(port.Port, out var input))
                    {
                        _ports[input].Pass(data);
                    }
                }
                break;
            case ControlCommand.SetRelays:
                _relay1 = data[0] != 0;
                _relay2 = data[1] != 0;
                break;
            default:
                // The other commands (jump, reboot, reload, boot, print, I2C, SPI, aux, MCUboot)
                // are accepted; I2C and SPI answers are whatever the echo page holds.
                break;
        }
    }

    /// <summary>
    /// The status block as SystemInfo documents it. The fixture's relay contacts drive inputs 1 to
    /// 3: input 1 through relay 2's normally-closed contact, input 2 through relay 2's
    /// normally-open and relay 1's normally-closed contacts, input 3 through relay 1's
    /// normally-open contact.
    /// </summary>
    private SystemStatus BuildStatus()
    {
        var tag = new byte[16];
        Encoding.ASCII.GetBytes(ApplicationTag.AsSpan(0, Math.Min(16, ApplicationTag.Length)), tag);
        var id = new byte[8];
        _macAddress.CopyTo(id, 0);
        return new SystemStatus
        {
            firmwareVersion = BuildNumber,
            hardwareVersion = PcbRevision | (int)ProductType << 16,
            digitalInputs = (!_relay2 ? 1 : 0) | (_relay2 && !_relay1 ? 2 : 0) | (_relay1 ? 4 : 0),
            uniqueId0 = BitConverter.ToInt32(id, 0),
            uniqueId1 = BitConverter.ToInt32(id, 4),
            appId0 = BitConverter.ToUInt64(tag, 0),
            appId1 = BitConverter.ToUInt64(tag, 8),
        };
    }

    private static void MarshalInto<T>(T value, Span<byte> target) where T : struct
    {
        var bytes = new byte[Marshal.SizeOf<T>()];
        var ptr = Marshal.AllocHGlobal(bytes.Length);
        try
        {
            Marshal.StructureToPtr(value, ptr, false);
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        bytes.CopyTo(target);
    }

    /// <summary>
    /// Memory is kept in 512-byte pages made on first write; unwritten memory reads as zeros.
    /// </summary>
    private void ReadMemory(int address, Span<byte> target)
    {
        for (var done = 0; done < target.Length;)
        {
            var offset = (address + done) % SectorSize;
            var count = Math.Min(SectorSize - offset, target.Length - done);
            if (_memory.TryGetValue((address + done) / SectorSize, out var page))
            {
                page.AsSpan(offset, count).CopyTo(target[done..]);
            }
            else
            {
                target.Slice(done, count).Clear();
            }
            done += count;
        }
    }

    private void WriteMemory(int address, ReadOnlySpan<byte> data)
    {
        for (var done = 0; done < data.Length;)
        {
            var offset = (address + done) % SectorSize;
            var count = Math.Min(SectorSize - offset, data.Length - done);
            var key = (address + done) / SectorSize;
            if (!_memory.TryGetValue(key, out var page))
            {
                _memory[key] = page = new byte[SectorSize];
            }
            data.Slice(done, count).CopyTo(page.AsSpan(offset));
            done += count;
        }
    }

    /// <summary>
    /// One port's counters and trace. NMEA 2000 ports carry 16-byte frames (body length, CAN id,
    /// 8 body bytes, as N2K.MakeSingleFramePacketHeader builds them) and keep whole frames only.
    /// </summary>
    private sealed class PortState(PortIndex port)
    {
        private readonly bool _isNmea2000 = port.IsNmea2000();
        private readonly List<byte> _trace = new();
        private int _dropped;

        public PortIndex Port => port;
        public int Bytes { get; set; }
        public int Lines { get; set; }

        private int Unit => _isNmea2000 ? N2kFrameLength : 1;

        public void Pass(ReadOnlySpan<byte> data)
        {
            Bytes += data.Length;
            Lines += _isNmea2000 ? data.Length / N2kFrameLength : data.Count((byte)'\n');
            var kept = Math.Min(data.Length, TraceCapacity - _trace.Count) / Unit * Unit;
            _trace.AddRange(data[..kept]);
            _dropped += data.Length - kept;
        }

        /// <summary>
        /// Content length, then the bytes that reached the trace since the last fetch (handed over
        /// now or dropped because the trace was full), then the content. What is handed over is
        /// gone from the trace.
        /// </summary>
        public void Fetch(Span<byte> sector)
        {
            var count = Math.Min(_trace.Count, (sector.Length - TraceHeaderLength) / Unit * Unit);
            BitConverter.TryWriteBytes(sector, count);
            BitConverter.TryWriteBytes(sector[4..], count + _dropped);
            CollectionsMarshal.AsSpan(_trace)[..count].CopyTo(sector[TraceHeaderLength..]);
            _trace.RemoveRange(0, count);
            _dropped = 0;
        }
    }

    public static void Main(string[] args)
    {
        var address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
        var tag = args.Length > 1 ? args[1] : "MUX_BUFFER";
        var productType = args.Length > 2 ? Enum.Parse<ProductType>(args[2], true) : ProductType.nHubC;
        var build = args.Length > 3 ? int.Parse(args[3]) : 120;

        using var hub = new NHubStandIn(address, tag, productType, build);
        hub.Start();
        Console.WriteLine($"nHub stand-in: {tag} on {productType}, build {build}, at {address}:{UdpPort}. Ctrl+C stops it.");
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        stop.Wait();
    }
}
