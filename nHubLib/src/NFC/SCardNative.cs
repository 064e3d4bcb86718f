using System.Runtime.InteropServices;
using System.Text;

namespace nHubLib.NFC;

/// <summary>
/// The PC/SC calls: winscard on Windows, libpcsclite elsewhere (bound by the resolver below).
/// pcsclite's DWORD and LONG are native longs (64-bit on Linux x64) where winscard's are 32-bit, so
/// both are declared as nint: a 32-bit callee reads and writes the low half of each, and results are
/// read through their low 32 bits. For winscard's A/W functions the runtime finds the "A" entry point
/// (CharSet.Ansi). The wrappers throw SmartCardException for any result other than Success.
/// </summary>
internal static class SCardNative
{
	private const string Library = "winscard";

	static SCardNative()
	{
		NativeLibrary.SetDllImportResolver(typeof(SCardNative).Assembly, (name, _, _) =>
			name == Library && !OperatingSystem.IsWindows() && NativeLibrary.TryLoad("libpcsclite.so.1", out var handle) ? handle : 0);
	}

	internal static nint EstablishContext(SCardScope scope)
	{
		Check(SCardEstablishContext((nint)scope, 0, 0, out var context));
		return context;
	}

	/// <summary>
	/// Result ignored: the context is given up either way.
	/// </summary>
	internal static void ReleaseContext(nint context) => SCardReleaseContext(context);

	internal static string[] ListReaders(nint context)
	{
		nint length = 0;
		Check(SCardListReaders(context, null, null, ref length));
		var names = new byte[length];
		Check(SCardListReaders(context, null, names, ref length));
		return Encoding.UTF8.GetString(names, 0, (int)length).Split('\0', StringSplitOptions.RemoveEmptyEntries);
	}

	internal static nint Connect(nint context, string reader, SCardShareMode mode, SCardProtocol protocols, out SCardProtocol activeProtocol)
	{
		nint active = 0;
		Check(SCardConnect(context, reader, (nint)mode, (nint)protocols, out var card, ref active));
		activeProtocol = (SCardProtocol)active;
		return card;
	}

	/// <summary>
	/// Result ignored: the handle is given up either way.
	/// </summary>
	internal static void Disconnect(nint card, SCardDisconnectDisposition disposition) => SCardDisconnect(card, (nint)disposition);

	/// <summary>
	/// Sends one short APDU and returns the response with its status word.
	/// </summary>
	internal static byte[] Transmit(nint card, SCardProtocol protocol, byte[] command)
	{
		// winscard's SCARD_IO_REQUEST holds two DWORDs; pcsclite's the same two fields as native longs.
		var sendPci = OperatingSystem.IsWindows()
			? MemoryMarshal.AsBytes(new[] { new SCARD_IO_REQUEST { dwProtocol = protocol, cbPciLength = Marshal.SizeOf<SCARD_IO_REQUEST>() } }.AsSpan()).ToArray()
			: MemoryMarshal.AsBytes(new nint[] { (nint)protocol, 2 * nint.Size }.AsSpan()).ToArray();
		var response = new byte[258];
		nint length = response.Length;
		Check(SCardTransmit(card, sendPci, command, command.Length, 0, response, ref length));
		return response[..(int)length];
	}

	private static void Check(nint result)
	{
		var code = (SCardResult)(uint)result;
		if (code != SCardResult.Success)
		{
			throw new SmartCardException(code);
		}
	}

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardEstablishContext(nint dwScope, nint pvReserved1, nint pvReserved2, out nint phContext);

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardReleaseContext(nint hContext);

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardListReaders(nint hContext, string? mszGroups, byte[]? mszReaders, ref nint pcchReaders);

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardConnect(nint hContext, string szReader, nint dwShareMode, nint dwPreferredProtocols, out nint phCard, ref nint pdwActiveProtocol);

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardDisconnect(nint hCard, nint dwDisposition);

	[DllImport(Library, CharSet = CharSet.Ansi)]
	private static extern nint SCardTransmit(nint hCard, byte[] pioSendPci, byte[] pbSendBuffer, nint cbSendLength, nint pioRecvPci, byte[] pbRecvBuffer, ref nint pcbRecvLength);
}
