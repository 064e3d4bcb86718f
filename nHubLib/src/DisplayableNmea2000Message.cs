/*
 * Wraps a received NMEA 2000 message for display through INmeaMessage, exposing its source,
 * destination, PGN, raw bytes and a text form. The decoded text is built once in the constructor,
 * using the PGN database when it knows the PGN, and is then cached. Key gives a grouping string
 * per source and PGN, plus an instance number for some PGNs.
 */
using Industrial2K;
using nHubLib.NMEA2000.Generation;
using Serilog;

namespace nHubLib;

public class DisplayableNmea2000Message : INmeaMessage
{
    private readonly NMEA2000Message _message;

    public DisplayableNmea2000Message(NMEA2000Message message)
    {
        _message = message;
        // Only PGNs found in the database get a name and a field expansion. An expansion error is
        // logged, and both that case and an unknown PGN fall back to a hyphenated hex dump such as
        // 01-A2-FF.
        if (PgnDatabase.TryGetPgn(_message, out var pgn))
        {
            PgnName = pgn.Id;
            try
            {
                ExpandedSentence = _message.ExpandFields();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to expand N2K message PGN {Pgn} - {Data}", _message.Id.LookupPGN, BitConverter.ToString(_message.Data.ToArray()));
                ExpandedSentence = BitConverter.ToString(Data.ToArray());
            }
        }
        else
        {
            ExpandedSentence = BitConverter.ToString(Data.ToArray());
        }
    }

    public string Key
    {
        get
        {
            switch (PGN)
            {
                case Pgn.SwitchBankStatus:
                case Pgn.SwitchBankControl:
                case Pgn.EngineRapidUpdate:
                case Pgn.EngineDynamicParameters:
                    // These PGNs carry an instance number, read here from the first eight bits of
                    // the data. It is added to the key as Source-PGN-instance, so each instance
                    // from one source stays separate.
                    byte instance = (byte)_message.GetBits(0, 8);
                    return $"{Source}-{PGN}-{instance}";
                default:
                    break;
            }
            return $"{Source}-{PGN}";
        }
    }

    public byte Source => _message.Source;
    public string SourceName => Source.ToString();

    public string DestinationName
    {
        get
        {
            if (!_message.Id.Broadcast)
            {
                return _message.Id.Destination.ToString();
            }
            return "BCast";
        }
    }

    public uint PGN => _message.Id.PGN;
    public ReadOnlyMemory<byte> Data => _message.Data;
    public NMEA2000Message Message => _message;
    private string? PgnName { get; }
    public int ByteLengthOnWire => 13; // 3 byte header + 1 data length + 8 bytes data + crc
    /// <summary>
    /// The PGN is right-aligned in six places and then shown as five hex digits, so 60928 gives "
    /// 60928-0EE00". The database name is appended in parentheses when it is known.
    /// </summary>
    public string MessageType => PgnName != null ? $"{PGN,6}-{PGN:X5} ({PgnName})" : $"{PGN,6}-{PGN:X5}";
    public string NakedSentence => $"{Source,2}-{PGN,6},{BitConverter.ToString(Data.ToArray())}";
    public string ExpandedSentence { get; }
    public int FrameCount => _message.FrameCount;
    public override string ToString()
    {
        return ExpandedSentence;
    }
}
