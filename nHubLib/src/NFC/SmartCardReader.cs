namespace nHubLib.NFC;

/// <summary>
/// One PC/SC reader, by name. BuildContext opens its PC/SC context; the first exchange connects to the
/// tag on the reader, and that connection is kept until an exchange fails, so IsConnected means a tag
/// was reached and has not been lost since.
/// </summary>
public class SmartCardReader
{
	private nint _context;
	private nint _card;
	private SCardProtocol _protocol;

	public SmartCardReader(string name)
	{
		Name = name;
	}

	public string Name { get; }

	public bool IsConnected => _card != 0;

	public void BuildContext()
	{
		_context = SCardNative.EstablishContext(SCardScope.User);
	}

	/// <summary>
	/// The UID of the tag on the reader (PC/SC GET DATA); throws when no tag answers.
	/// </summary>
	public byte[] ReadCardID()
	{
		return Transmit([0xFF, 0xCA, 0x00, 0x00, 0x00]);
	}

	/// <summary>
	/// Sends one ISO 15693 request frame (flags, command, parameters; the reader adds the CRC) through
	/// the reader's transparent exchange (PC/SC part 3 supplement: FF C2 00 01 with the Transceive data
	/// object 0x95) and returns the tag's response frame (data object 0x97).
	/// </summary>
	public byte[] Exchange(byte[] frame)
	{
		var length = frame.Length < 0x80 ? new[] { (byte)frame.Length } : [0x81, (byte)frame.Length];
		byte[] command = [0xFF, 0xC2, 0x00, 0x01, (byte)(1 + length.Length + frame.Length), 0x95, .. length, .. frame, 0x00];
		var response = Transmit(command);
		// BER-TLV data objects; the generic error status C0 names the failed object (0 when none).
		for (var i = 0; i + 1 < response.Length;)
		{
			var tag = response[i++];
			int size = response[i++];
			if (size > 0x80)
			{
				var sizeBytes = size - 0x80;
				size = 0;
				for (var n = 0; n < sizeBytes; n++)
				{
					size = size << 8 | response[i++];
				}
			}

			if (tag == 0xC0 && size > 0 && response[i] != 0)
			{
				throw new SmartCardException(SCardResult.UnresponsiveCard, $"Transparent exchange failed: {Convert.ToHexString(response, i, size)}");
			}

			if (tag == 0x97)
			{
				return response[i..(i + size)];
			}

			i += size;
		}

		throw new SmartCardException(SCardResult.UnresponsiveCard, "The tag did not answer");
	}

	/// <summary>
	/// Connects first where needed; a failure drops the connection so that the next call reconnects.
	/// Returns the response without its status word, which must be 90 00.
	/// </summary>
	private byte[] Transmit(byte[] command)
	{
		if (!IsConnected)
		{
			_card = SCardNative.Connect(_context, Name, SCardShareMode.Shared, SCardProtocol.T0 | SCardProtocol.T1, out _protocol);
			// Opens the transparent session that Exchange uses (Manage Session: Start Transparent Session).
			Transmit([0xFF, 0xC2, 0x00, 0x00, 0x02, 0x81, 0x00, 0x00]);
		}

		try
		{
			var response = SCardNative.Transmit(_card, _protocol, command);
			if (response.Length < 2 || response[^2] != 0x90 || response[^1] != 0x00)
			{
				throw new SmartCardException(SCardResult.UnresponsiveCard, $"Reader answered {Convert.ToHexString(response)}");
			}

			return response[..^2];
		}
		catch (SmartCardException)
		{
			SCardNative.Disconnect(_card, SCardDisconnectDisposition.Reset);
			_card = 0;
			throw;
		}
	}
}
