using System.ComponentModel.DataAnnotations;

namespace nHubLib.NMEA2000.Generation;

/// <summary>
/// Immutable container for specifying a PGN field for NMEA 2000 generation
/// Immutable as fields can be put in many PGNs, so the values are stored in the generator class
/// instead.
/// </summary>
public record N2KFieldRequest ( byte FieldNumber, uint FieldValue, int ValueByteCount )
{ 
}
