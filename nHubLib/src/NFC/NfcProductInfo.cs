using System.Buffers.Binary;
using System.Text;

namespace nHubLib.NFC;

/// <summary>
/// The identity a hub leaves in its tag's EEPROM; the layout is given at the top of NfcHubConnection.
/// </summary>
public class NfcProductInfo
{
	public const int Size = 36;

	public NfcProductInfo(byte[] data)
	{
		IsValid = data.AsSpan(0, 4).SequenceEqual("nHPI"u8);
		MacAddress = Convert.ToHexString(data, 4, 6);
		var imei = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(12));
		IMEI = imei == 0 ? "" : imei.ToString("D15");
		ApplicationTag = Encoding.ASCII.GetString(data, 20, 16).TrimEnd('\0');
	}

	public bool IsValid { get; }
	public string ApplicationTag { get; }

	/// <summary>
	/// 12 hex digits.
	/// </summary>
	public string MacAddress { get; }

	/// <summary>
	/// 15 digits, or empty when the hub has no modem.
	/// </summary>
	public string IMEI { get; }
}
