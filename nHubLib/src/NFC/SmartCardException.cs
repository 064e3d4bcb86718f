namespace nHubLib.NFC;

/// <summary>
/// A PC/SC call that failed, or a tag that did not answer as asked (then UnresponsiveCard).
/// </summary>
public class SmartCardException : Exception
{
	public SmartCardException(SCardResult resultCode, string? message = null)
		: base(message ?? $"PC/SC error 0x{(uint)resultCode:X8}")
	{
		ResultCode = resultCode;
	}

	public SCardResult ResultCode { get; }
}
