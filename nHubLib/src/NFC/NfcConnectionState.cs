/*
 * Tracks NFC progress: no reader, a reader without a card, or a connected card.
 */
namespace nHubLib.NFC;

public enum NfcConnectionState
{
	NoReader,
	NoCard,
	Connected
}
