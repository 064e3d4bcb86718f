/*
 * Mirrors PC/SC smart-card result codes and the sharing, protocol and disconnect values passed to
 * native card calls, plus an I/O request header.
 */
using System;
using System.Runtime.InteropServices;

namespace nHubLib.NFC;

public enum SCardScope
{
	User,
	Terminal,
	System,
}

public enum SCardResult : uint
{
	Success = 0,
	SharingViolation = 0x8010000B,
	CardRemoved = 0x80100069,
	UnknownReader = 0x80100009,
	UnresponsiveCard = 0x80100066,
}

public enum SCardShareMode { Exclusive = 0x1, Shared = 0x2, Direct = 0x3 }

[Flags]
public enum SCardProtocol { T0 = 0x1, T1 = 0x2 }

public enum SCardDisconnectDisposition { Leave, Reset, Unpower, Eject }

/// <summary>
/// Sequential layout keeps the protocol field before the length when the struct is marshaled.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SCARD_IO_REQUEST
{
	public SCardProtocol dwProtocol;
	public int cbPciLength;
}
