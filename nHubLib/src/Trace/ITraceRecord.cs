/*
 * One trace entry, with its validity, printable and expanded text, and parsed message.
 */
namespace nHubLib.Trace;

public interface ITraceRecord
{
	bool IsValid { get; }

	string AsPrintableString { get; }

	string AsExpandedString { get; }

	INmeaMessage AsMessage { get; }
}
