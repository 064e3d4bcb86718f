/*
 * Accumulates raw device bytes, exposes the parsed trace records, and empties them on Clear.
 */
namespace nHubLib.Trace;

public interface ITraceReader
{
	void AddNewData(byte[] dataFromDevice);

	IEnumerable<ITraceRecord> GetRecords();

	void Clear();
}
