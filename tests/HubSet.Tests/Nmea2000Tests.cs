/*
 * Tests NMEA 2000 trace decoding and the pieces around it. TraceBuffer wraps 16-byte frames in the
 * header a trace fetch carries, and Read passes that buffer through N2KTraceReader. The helpers
 * build address-claim frames and fast-packet product-information frames. The tests cover
 * fast-packet reassembly and expanded text, per-instance keys, and the address table that pairs
 * claimed NAMEs with product details and labels. They also read N2KEngine frames back field by
 * field, check the core reader's PGN listing, parse DBC lines, and parse decimals under a comma
 * culture.
 */
using System.Globalization;
using System.Buffers.Binary;
using nHubLib;
using nHubLib.NMEA2000;
using nHubLib.NMEA2000.Generation;
using nHubLib.Trace;
using Xunit;

namespace HubSet.Tests;

public class Nmea2000Tests
{
    // Garmin (229), unique number 0x1ABCD, device instance 0x12, function 130, class Navigation (60),
    // industry group 4, arbitrary address capable.
    private const ulong PlotterName = 0x1ABCDUL | 229UL << 21 | 0x12UL << 32 | 130UL << 40 | 60UL << 49 | 4UL << 60 | 1UL << 63;

    /// <summary>A trace fetch as the device delivers it: content length, total bytes, 16-byte frames.</summary>
    private static byte[] TraceBuffer(IEnumerable<byte[]> frames, int missing = 0)
    {
        var body = frames.SelectMany(f => f).ToArray();
        var buffer = new byte[8 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(buffer, body.Length);
        // The second count exceeds the first by the bytes the device could not deliver; the reader
        // turns that gap into a record of its own.
        BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(4), body.Length + missing);
        body.CopyTo(buffer, 8);
        return buffer;
    }

    internal static List<ITraceRecord> Read(IEnumerable<byte[]> frames, int missing = 0)
    {
        var reader = new N2KTraceReader();
        reader.AddNewData(TraceBuffer(frames, missing));
        return reader.GetRecords().ToList();
    }

    /// <summary>
    /// Casts to the display type to reach the frame count, data, key and expanded text.
    /// </summary>
    private static DisplayableNmea2000Message Message(ITraceRecord record) => (DisplayableNmea2000Message)record.AsMessage;

    private static byte[] AddressClaim(byte source, ulong name)
    {
        // OR-ing 0xFF into the address-claim PGN sends it to broadcast, shown as BCast in the
        // expanded text. The NAME fills the eight data bytes from offset 8.
        var frame = N2K.MakeSingleFramePacketHeader(6, source, Pgn.ISOAddressClaim | 0xFF, 8);
        BinaryPrimitives.WriteUInt64LittleEndian(frame.AsSpan(8), name);
        return frame;
    }

    private static IEnumerable<byte[]> ProductInformation(byte source, string model, string serial)
    {
        // 134 bytes: 128 bytes of space-padded text from offset 4, with the model at 4 and the
        // serial at 100. All other bytes stay zero.
        var body = new byte[134];
        Array.Fill(body, (byte)' ', 4, 128);
        System.Text.Encoding.ASCII.GetBytes(model).CopyTo(body, 4);
        System.Text.Encoding.ASCII.GetBytes(serial).CopyTo(body, 100);
        return N2K.MakeFastPacketSequence(6, source, Pgn.ProductInformation, body);
    }

    [Fact]
    public void TraceReaderGivesOneRecordPerMessageAndReassemblesFastPackets()
    {
        // The 32 missing bytes make a third record after the two messages.
        var records = Read([AddressClaim(0x23, PlotterName), .. ProductInformation(0x23, "GPSMAP 8612", "5A1234")], missing: 32);

        Assert.Equal(3, records.Count);
        // Printable form: source 35 (0x23), PGN 61183 (0xEEFF), and the raw data bytes, which hold
        // the NAME in little-endian order.
        Assert.Equal("35- 61183 CD-AB-A1-1C-12-82-78-C0", records[0].AsPrintableString);
        // The fields come from PlotterName: 0x1ABCD is 109517, and instance 0x12 splits into lower
        // bits 2 and upper bits 2.
        Assert.Equal("35→BCast:  61183-0EEFF (isoAddressClaim) Unique Number: 109517, Manufacturer Code: Garmin, "
                     + "Device Instance Lower: 2, Device Instance Upper: 2, Device Function: 130, Device Class: Navigation, "
                     + "System Instance: 0, Industry Group: 4, Arbitrary Address Capable: 1", records[0].AsExpandedString);

        var product = Message(records[1]);
        // A fast packet's first frame carries 6 data bytes and each later frame 7. For 134 bytes,
        // 19 more frames give 6 + 19 × 7 = 139 ≥ 134, so 20 frames in all.
        Assert.Equal(20, product.FrameCount);
        Assert.Equal(134, product.Data.Length);
        Assert.Contains("(productInformation) NMEA 2000 Version: 0, Product Code: 0, Model ID: GPSMAP 8612, Software Version Code: , "
                        + "Model Version: , Model Serial Code: 5A1234,", records[1].AsExpandedString);
        Assert.Equal("[32 bytes of data are missing]", records[2].AsPrintableString);
    }

    [Theory]
    [InlineData(127245u, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })]    // not in the PGN database
    [InlineData(60928u | 0xFF, new byte[] { 1, 2, 3, 4 })]          // too short for its fields
    public void UnknownOrShortMessagesExpandToHex(uint pgn, byte[] data)
    {
        var frame = N2K.MakeSingleFramePacketHeader(6, 0x23, pgn, data.Length);
        data.CopyTo(frame, 8);

        var message = Message(Read([frame]).Single());

        // Such messages expand to their data bytes as dash-separated hex, for example 01-02-03-04.
        Assert.Equal(BitConverter.ToString(data), message.ExpandedSentence);
    }

    [Fact]
    public void AddressTableLearnsDevicesAndTheirLabels()
    {
        var configuration = new Nmea2000Configuration { KnownDevices = [], DeviceLabels = ["Plotter", "Depth"] };
        configuration.AssignDeviceToLabel(PlotterName, "Plotter");
        var table = new NmeaAddressTable();
        // The product information comes before any address claim from 0x23, so at first the table
        // knows that address only by its product details.
        var messages = Read([.. ProductInformation(0x23, "GPSMAP 8612", "5A1234"), AddressClaim(0x23, PlotterName), AddressClaim(0x30, 999UL << 21 | 75UL << 49)])
            .Select(r => Message(r).Message).ToList();

        Assert.True(table.Add(messages[0], configuration));
        Assert.Equal("N/A", table.Devices.Single().DeviceLabel);  // no NAME before the address claim
        // Add returns true for an address not yet in the table and false when it only updates a
        // known one. Here the claim from 0x23 adds a NAME to the existing row.
        Assert.False(table.Add(messages[1], configuration));
        Assert.True(table.Add(messages[2], configuration));

        var devices = table.Devices.ToList();
        Assert.Equal((byte)0x23, devices[0].Address);
        Assert.Equal(PlotterName, devices[0].IsoName);
        Assert.Equal(("Garmin", "Navigation", "GPSMAP 8612", "5A1234", "Plotter"),
                     (devices[0].Manufacturer, devices[0].Class, devices[0].Description, devices[0].Serial, devices[0].DeviceLabel));
        // Manufacturer 999 has no name and shows as the number, and class 75 decodes to its name.
        // A device with a NAME but no assigned label shows -.
        Assert.Equal(("999", "Sensor Communication Interface", "-"), (devices[1].Manufacturer, devices[1].Class, devices[1].DeviceLabel));
        // Reassigning the NAME moves it from one label to the other.
        configuration.AssignDeviceToLabel(PlotterName, "Depth");
        Assert.Equal("Depth", configuration.GetDeviceLabel(PlotterName));
    }

    [Theory]
    [InlineData(127501u, "16-127501-5")]
    [InlineData(127245u, "16-127245")]
    public void KeySeparatesInstancesOfInstancedPgns(uint pgn, string key)
    {
        var frame = N2K.MakeSingleFramePacketHeader(6, 0x10, pgn, 8);
        // The first data byte, 5, is the instance. 127501 is instanced and gains the instance in
        // its key; 127245 is not.
        frame[8] = 5;

        Assert.Equal(key, Message(Read([frame]).Single()).Key);
    }

    [Fact]
    public void GeneratedMessagesDecodeToTheirValues()
    {
        var dynamic = N2KEngine.GenerateDynamicParameters(0x10, 1, 2.5, 90, 80, 13.8, 12.7, TimeSpan.FromHours(2.5), 1.2, 0.5, 0x0102, 0x0304, -5, 40).ToList();
        var next = N2KEngine.GenerateDynamicParameters(0x10, 2, 2.5, 80).ToList();
        // The engine parameters take four frames. The low five bits of each first data byte count
        // 0 to 3, and the top three bits carry a sequence id.
        Assert.Equal(4, dynamic.Count);
        Assert.Equal([0, 1, 2, 3], dynamic.Select(f => f[8] & 0x1F));
        // The next message's sequence id is one more, wrapping at 8.
        Assert.Equal((dynamic[0][8] >> 5) + 1 & 7, next[0][8] >> 5);

        var records = Read([N2K.MakePgnRequest(0xfe, 0x23, Pgn.ProductInformation), .. dynamic, .. next,
                            .. N2KEngine.GenerateRapidUpdate(0x10, 3, 1500, 150000, 7), .. N2KEngine.GenerateRudder(0x10, 0, 10),
                            .. N2KEngine.GenerateTransmissionParameters(0x10, 0, 1, 3.5, 70)])
            .Select(Message).ToList();
        // Six records: the request, the two engine messages reassembled, then rapid update, rudder
        // and transmission.
        Assert.Equal(6, records.Count);

        var request = records[0];
        // The request goes from 254 to 35, with 3 data bytes holding the requested PGN 126996.
        Assert.Equal(("254", "35", "PGN: 126996"), (request.SourceName, request.DestinationName, request.ExpandedSentence));
        Assert.Equal(3, request.Data.Length);

        var engine = records[1].Message;
        Assert.Equal("16-127489-1", records[1].Key);
        // Inputs traced to raw fields: 2.5 becomes 2500; 90 becomes 3631, which is (90 + 273.15) ×
        // 10 truncated; 80 becomes 35315, which is (80 + 273.15) × 100; 13.8 becomes 1380; 2.5
        // hours becomes 9000 seconds; and -5 becomes 0xFB, its 8-bit two's complement.
        Assert.Equal([1UL, 2500, 3631, 35315, 1380, 127, 9000, 1200, 50, 0x0102, 0x0304, 0xFB, 40],
                     new[] { (0, 8), (8, 16), (24, 16), (40, 16), (56, 16), (72, 16), (88, 32), (120, 16), (136, 16), (160, 16), (176, 16), (192, 8), (200, 8) }
                         .Select(f => engine.GetBits(f.Item1, f.Item2)));
        // The second call gave only four values, so the field at bit 24 is all ones (0xFFFF),
        // while 80 again gives 35315.
        Assert.Equal((0xFFFFUL, 35315UL), (records[2].Message.GetBits(24, 16), records[2].Message.GetBits(40, 16)));

        var rapid = records[3].Message;
        Assert.Equal("16-127488-3", records[3].Key);
        // 1500 becomes 6000, four raw units per input unit, and 150000 becomes 1500, one hundredth
        // of the input.
        Assert.Equal((6000UL, 1500UL, 7UL), (rapid.GetBits(8, 16), rapid.GetBits(24, 16), rapid.GetBits(40, 8)));
        // 10 becomes 1745: 10° is 0.17453 radians, stored in units of 0.0001.
        Assert.Equal(1745UL, records[4].Message.GetBits(32, 16));
        // 3.5 becomes 3500, and 70 becomes 34315, which is (70 + 273.15) × 100.
        Assert.Equal((1UL, 3500UL, 34315UL), (records[5].Message.GetBits(8, 8), records[5].Message.GetBits(16, 16), records[5].Message.GetBits(32, 16)));
    }

    [Fact]
    public void CoreTraceReaderListsPgnsAndTheirLastSenders()
    {
        var reader = new N2KCoreTraceReader();
        reader.AddNewData(TraceBuffer([AddressClaim(0x23, PlotterName), N2K.MakePgnRequest(0xfe, 0x23, Pgn.ISOAddressClaim), AddressClaim(0x30, 1)]));

        // The core reader shows the source and PGN in hex, keeping a request's destination in the
        // low byte: 0xEA00 sent to 0x23 is shown as 0000ea23.
        Assert.Equal(["[23] PGN 0000eeff", "[fe] PGN 0000ea23", "[30] PGN 0000eeff"], reader.GetRecords().Select(r => r.AsPrintableString));
        // The table keeps the last sender of each PGN. Both claims use 0xEEFF, so the later one
        // from 0x30 wins.
        Assert.Equal(new Dictionary<uint, byte> { [0xEEFF] = 0x30, [0xEA23] = 0xFE }, reader.PgnSenderTable);
    }

    [Fact]
    public void DbcLinesParseByKind()
    {
        const string message = "BO_ 2364540158 EEC1: 8 Vector__XXX";
        const string signal = " SG_ EngineSpeed : 24|16@1+ (0.125,0) [0|8031.875] \"rpm\" Vector__XXX";

        // The BO_ line gives the id, the name and the length in bytes.
        Assert.True(DbcMessageDescriptor.TryParse(message, out var m));
        Assert.Equal((2364540158u, "EEC1", 8), (m.Id, m.Name, m.LengthBytes));
        // 24|16@1+ means start bit 24, 16 bits long, little-endian (@1) and unsigned (+). Scale
        // and offset come from the parentheses and the range from the brackets.
        Assert.True(DbcSignalDescriptor.TryParse(signal, out var s));
        Assert.Equal(("EngineSpeed", 24, 16, true, false, 0.125, 0.0, 0.0, 8031.875, "rpm"),
                     (s.Name, s.BitStart, s.BitLength, s.IsLittleEndian, s.IsSigned, s.Scale, s.Offset, s.Min, s.Max, s.Unit));
        // Each parser rejects the other kind of line.
        Assert.False(DbcMessageDescriptor.TryParse(signal, out _));
        Assert.False(DbcSignalDescriptor.TryParse(message, out _));
    }

    [Fact]
    public void ProtocolDecimalsParseWithADotUnderACommaCulture()
    {
        var saved = CultureInfo.CurrentCulture;
        // A culture with a comma decimal separator and dot grouping; parsing that followed this
        // culture would misread 0.125.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
        CultureInfo.CurrentCulture = comma;
        try
        {
            Assert.True(DbcSignalDescriptor.TryParse(" SG_ Rate : 0|16@1+ (0.125,-2.5) [0|8031.875] \"L/h\" Vector__XXX", out var s));
            Assert.Equal((0.125, -2.5, 8031.875), (s.Scale, s.Offset, s.Max));
            // SafeDoubleToken reads field index 5 as 12.5 whatever the current culture.
            Assert.Equal(12.5, new NmeaSentence('$', "IIVHW,,T,,M,12.5,N").SafeDoubleToken(5));
        }
        finally
        {
            // The culture is restored even on failure, so later tests in the process keep their
            // own.
            CultureInfo.CurrentCulture = saved;
        }
    }
}
