using Serilog;

namespace nHubLib.NFC;

public static class SmartCardReaderEnumerator
{
	/// <summary>
	/// Lists the system's PC/SC readers. Without the PC/SC library, its service or a reader the list
	/// is empty, so NFC stays off.
	/// </summary>
	public static IReadOnlyList<SmartCardReader> FindReaders(CancellationToken ct)
	{
		return ForEachReader(ct, (_, name) => new SmartCardReader(name));
	}

	/// <summary>
	/// Resets the card on every reader: a direct connection needs no answering card, and leaving it
	/// with Reset cycles the card. Failures are logged.
	/// </summary>
	public static void ResetAllReaders(CancellationToken ct)
	{
		ForEachReader(ct, (context, name) =>
		{
			SCardNative.Disconnect(SCardNative.Connect(context, name, SCardShareMode.Direct, 0, out _), SCardDisconnectDisposition.Reset);
			return name;
		});
	}

	private static List<T> ForEachReader<T>(CancellationToken ct, Func<nint, string, T> action)
	{
		try
		{
			var context = SCardNative.EstablishContext(SCardScope.User);
			try
			{
				return SCardNative.ListReaders(context).Select(name =>
				{
					ct.ThrowIfCancellationRequested();
					return action(context, name);
				}).ToList();
			}
			finally
			{
				SCardNative.ReleaseContext(context);
			}
		}
		catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or SmartCardException)
		{
			Log.Information("No smart-card readers: {Reason}", e.Message);
			return [];
		}
	}
}
