// Stand-in for the Industrial2K library (no registry serves it), written from nHubLib's callers.
namespace Industrial2K;

/// <summary>
/// The parts of a 29-bit NMEA 2000 CAN id: priority in bits 26-28, the PGN field in bits 8-25 and
/// the source address in the low byte. PDU1 PGNs (PDU format byte below 240) carry the destination
/// address in their low byte; PDU2 PGNs are always broadcast.
/// </summary>
public readonly struct NMEA2000Id
{
    private readonly uint _canId;

    internal NMEA2000Id(uint canId) => _canId = canId;

    /// <summary>The PGN field as sent, including the destination byte of a PDU1 PGN.</summary>
    public uint PGN => (_canId >> 8) & 0x3FFFF;

    private bool IsPdu1 => ((PGN >> 8) & 0xFF) < 240;

    /// <summary>The PGN as the database knows it: a PDU1 PGN with its destination byte cleared.</summary>
    public uint LookupPGN => IsPdu1 ? PGN & 0x3FF00 : PGN;

    public byte Destination => IsPdu1 ? (byte)PGN : (byte)0xFF;

    public bool Broadcast => Destination == 0xFF;

    internal byte Source => (byte)_canId;
}
