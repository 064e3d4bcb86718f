/*
 * Outcome of passing one line to the AIS decoder, from irrelevant to processed.
 */
namespace nHubLib.Trace;

public enum AisDecoderResult
{
	IrrelevantLine,
	IncompleteMessage,
	InvalidMessage,
	ProcessedMessage
}
