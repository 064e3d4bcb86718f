/*
 * Packs the MMSI, IMO number and a 20-character ship name into an application data block behind a
 * signed header, and reads it back. Names are stored one byte per character as an index into the
 * AIS 6-bit character table, so only upper case letters, digits, space and common punctuation
 * survive a round trip.
 */
using System.Buffers.Binary;
using System.Text;
using nHubLib.Configuration;

namespace FirmwareRepository.ConfigForm;

public class AisGateConfig
{
	private const uint _signature = 0x13245691;

	private const string _stringConversionChars = "@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ !\"#$%&'()*+,-./0123456789:;<=>?";

	public uint MMSI { get; set; }
	public uint IMO  { get; set; }
	public string Name { get; set; }

	public byte[] ToBinary()
	{
		// The 28-byte body holds MMSI at offset 8, IMO at 12 and the 20-byte name at 16, with both
		// numbers little-endian.
		var header = new ApplicationConfigHeader(_signature, 28);
		
		var bytes = header.ToBinary();
		var result = new byte[header.TotalLength];
		bytes.CopyTo(result, 0);

		BinaryPrimitives.WriteUInt32LittleEndian(result.AsSpan(8), MMSI);
		BinaryPrimitives.WriteUInt32LittleEndian(result.AsSpan(12), IMO);
		WriteVesselName(result.AsSpan(16));

		return result;	
	}
	
	public static AisGateConfig FromBinary(ReadOnlySpan<byte> data)
	{
		var header = ApplicationConfigHeader.FromBinary(data);
		// A block with another signature or body length yields MMSI 0, IMO 0 and no name.
		if (header.Signature != _signature || header.BodyLength != 28)
			return new();
		
		return new AisGateConfig
		{
			MMSI = BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(8)),
			IMO = BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(12)),
			Name = Ais6BitToString(data.Slice(16), 20)
		};
	}
	
	private void WriteVesselName(Span<byte> dest)
	{
		StringToAis6Bit(dest, Name, 20);
	}
	
	private static void StringToAis6Bit(Span<byte> dest, string text, int length)
	{
		// Exactly length bytes are written: null or short text is padded with 0 and longer text is
		// cut, so "ab" becomes 1, 2 followed by 18 zeros.
		for (int idx = 0; idx < length; idx++)
		{
			int charIndex = -1;
			if (text is not null && idx < text.Length)
			{
				charIndex = _stringConversionChars.IndexOf(char.ToUpperInvariant(text[idx]));
			}
			
			if (charIndex < 0)
			{
				dest[idx] = 0; // Replace unmapped characters with '@' = 0.
			}
			else
			{
				dest[idx] = (byte) charIndex;
			}
		}
	}

	private static string Ais6BitToString(ReadOnlySpan<byte> source, int byteCount)
	{
		var result = new StringBuilder();
		for (int idx = 0; idx < byteCount; idx++)
		{
			// Only the low 6 bits select a character, so 0x41 reads as 1, which is 'A'.
			int charIndex =  source[idx] & 0x3f;
			result.Append(_stringConversionChars[charIndex]);
		}
		
		// Trailing '@' is padding, so "AB" plus 18 zero bytes reads back as "AB"; a name that
		// really ends in '@' loses it.
		return result.ToString().TrimEnd('@');
	}
}
