using System.Buffers.Binary;
using nHubLib.Utilities;

namespace nHubLib.NFC;

/// <summary>
/// Talks to an nHubMini through the ST25DV tag on its board. Every step is one ISO 15693 request
/// (flags 0x02: high data rate, not addressed) sent with SmartCardReader.Exchange; the ST25 custom
/// commands (0xA0 and up) carry ST's IC manufacturer code 0x02 after the command code. A response
/// with error flag 0x01 raises SmartCardException (UnresponsiveCard); a hub that does not answer
/// through the mailbox, or refuses, raises IOException.
///
/// Product information: the hub's firmware writes it into the tag's user EEPROM at start-up, so it
/// reads with the hub unpowered: ReadMultipleBlocks from block 0 (4-byte blocks), NfcProductInfo.Size
/// bytes:
/// <code>
/// offset  size  field
///  0      4     "nHPI" (IsValid: the hub has written its information)
///  4      6     MAC address in wire order (MacAddress: 12 hex digits)
/// 10      2     reserved, zero
/// 12      8     IMEI, ulong little-endian, 0 without a modem (IMEI: 15 digits or empty)
/// 20      16    application tag, ASCII, zero padded
/// </code>
/// Configuration and crypto key: carried through the tag's fast-transfer mailbox to the hub's
/// firmware, which serves them from the same memory map as over USB. Each transfer first empties and
/// enables the mailbox (MB_CTRL_Dyn written None, then Enable); then for each chunk it writes one
/// request message (WriteMessage), polls MB_CTRL_Dyn until HostPutMessage (the hub's answer is there;
/// RfMissedMessage or 2 s without it: no answer) and reads the answer (ReadMessageLength gives its
/// length - 1, ReadMessage from pointer 0):
/// <code>
/// request  0: op 'R' or 'W' | 1: address, uint32 LE (MemoryMap) | 5: count, ushort LE | 7: data ('W')
/// answer   0: op, repeated  | 1: status, 0 = done                | 2: count bytes of data ('R')
/// </code>
/// A chunk is at most ChunkSize bytes, so that each request and answer fits one short APDU.
/// - ReadConfiguration reads MemoryMap.SystemConfigurationStart upward until it has the block's header
///   ("nH", ushort length) and that many bytes of data, and returns just that; without the "nH"
///   header it returns the first chunk as read.
/// - WriteConfiguration writes the header and data of the block it is given, not its padding to
///   0x1000; the hub takes the configuration once it holds the whole block.
/// - WriteCryptoKey writes the 40-byte key frame (length, key, CRC32) to MemoryMap.CryptoKeys in one
///   message.
/// </summary>
public static class NfcHubConnection
{
	private const byte RequestFlags = 0x02;
	private const byte StManufacturerCode = 0x02;
	private const byte ErrorFlag = 0x01;
	private const int ChunkSize = 128;
	private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(2);

	public static NfcProductInfo ReadProductInfo(SmartCardReader reader, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		return new NfcProductInfo(Request(reader, ST25Command.ReadMultipleBlocks, 0, NfcProductInfo.Size / 4 - 1));
	}

	public static byte[] ReadConfiguration(SmartCardReader reader, IProgress<ProgressReport> progress, CancellationToken ct)
	{
		const int start = (int)MemoryMap.SystemConfigurationStart;
		OpenMailbox(reader);
		var first = MailboxRequest(reader, 'R', start, ChunkSize, [], ct);
		if (first[0] != 'n' || first[1] != 'H')
		{
			return first;
		}

		var config = new byte[Math.Min(4 + BinaryPrimitives.ReadUInt16LittleEndian(first.AsSpan(2)), MemoryMap.SystemConfigurationEnd - MemoryMap.SystemConfigurationStart)];
		first.AsSpan(0, Math.Min(first.Length, config.Length)).CopyTo(config);
		for (var offset = first.Length; offset < config.Length; offset += ChunkSize)
		{
			progress.Report(new ProgressReport(100 * offset / config.Length, "Reading configuration"));
			MailboxRequest(reader, 'R', start + offset, Math.Min(ChunkSize, config.Length - offset), [], ct).CopyTo(config, offset);
		}

		progress.Report(new ProgressReport(100, "Configuration read"));
		return config;
	}

	public static void WriteConfiguration(SmartCardReader reader, byte[] data, IProgress<ProgressReport> progress, CancellationToken ct)
	{
		OpenMailbox(reader);
		var length = Math.Min(4 + BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2)), data.Length);
		for (var offset = 0; offset < length; offset += ChunkSize)
		{
			progress.Report(new ProgressReport(100 * offset / length, "Writing configuration"));
			var chunk = data.AsSpan(offset, Math.Min(ChunkSize, length - offset));
			MailboxRequest(reader, 'W', (int)MemoryMap.SystemConfigurationStart + offset, chunk.Length, chunk, ct);
		}

		progress.Report(new ProgressReport(100, "Configuration written"));
	}

	public static void WriteCryptoKey(SmartCardReader reader, ReadOnlySpan<byte> key, IProgress<ProgressReport> progress, CancellationToken ct)
	{
		OpenMailbox(reader);
		progress.Report(new ProgressReport(0, "Writing crypto key"));
		MailboxRequest(reader, 'W', (int)MemoryMap.CryptoKeys, key.Length, key, ct);
		progress.Report(new ProgressReport(100, "Crypto key written"));
	}

	private static void OpenMailbox(SmartCardReader reader)
	{
		Request(reader, ST25Command.WriteDynamicConfiguration, StManufacturerCode, (byte)ST25DynamicConfigRegister.MB_CTRL_Dyn, (byte)MbCtrlBits.None);
		Request(reader, ST25Command.WriteDynamicConfiguration, StManufacturerCode, (byte)ST25DynamicConfigRegister.MB_CTRL_Dyn, (byte)MbCtrlBits.Enable);
	}

	private static byte[] MailboxRequest(SmartCardReader reader, char op, int address, int count, ReadOnlySpan<byte> data, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		var message = new byte[7 + data.Length];
		message[0] = (byte)op;
		BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(1), address);
		BinaryPrimitives.WriteUInt16LittleEndian(message.AsSpan(5), (ushort)count);
		data.CopyTo(message.AsSpan(7));
		Request(reader, [ST25Command.WriteMessage, StManufacturerCode, (byte)(message.Length - 1), .. message]);

		var deadline = DateTime.UtcNow + AnswerTimeout;
		MbCtrlBits control;
		while (((control = (MbCtrlBits)Request(reader, ST25Command.ReadDynamicConfiguration, StManufacturerCode, (byte)ST25DynamicConfigRegister.MB_CTRL_Dyn)[0]) & MbCtrlBits.HostPutMessage) == 0)
		{
			if ((control & MbCtrlBits.RfMissedMessage) != 0 || DateTime.UtcNow > deadline)
			{
				throw new IOException($"The hub did not answer NFC request '{op}' at 0x{address:X}");
			}

			ct.WaitHandle.WaitOne(20);
			ct.ThrowIfCancellationRequested();
		}

		var length = Request(reader, ST25Command.ReadMessageLength, StManufacturerCode)[0] + 1;
		var answer = Request(reader, ST25Command.ReadMessage, StManufacturerCode, 0, (byte)(length - 1));
		if (answer.Length < 2 + (op == 'R' ? count : 0) || answer[0] != (byte)op || answer[1] != 0)
		{
			throw new IOException($"The hub refused NFC request '{op}' at 0x{address:X}: {Convert.ToHexString(answer)}");
		}

		return answer[2..];
	}

	/// <summary>
	/// Sends one request frame and returns the response after its flags byte.
	/// </summary>
	private static byte[] Request(SmartCardReader reader, params byte[] request)
	{
		var response = reader.Exchange([RequestFlags, .. request]);
		if (response.Length == 0 || (response[0] & ErrorFlag) != 0)
		{
			throw new SmartCardException(SCardResult.UnresponsiveCard, $"The tag refused command 0x{request[0]:X2}: {Convert.ToHexString(response)}");
		}

		return response[1..];
	}
}
