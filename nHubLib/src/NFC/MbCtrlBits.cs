/*
 * Flag bits of the mailbox control register, combined with |; no bit 0x08 is defined.
 */
namespace nHubLib.NFC;

using System;

[Flags]
public enum MbCtrlBits
{
	None = 0x00,
	Enable = 0x01,
	HostPutMessage = 0x02,
	RfPutMessage = 0x04,
	HostMissedMessage = 0x10,
	RfMissedMessage = 0x20,
	HostCurrentMessage = 0x40,
	RfCurrentMessage = 0x80
}
