using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace nHubLib.GearSimulation;

/// <summary>
/// A source whose data is made afresh by GetData once every Interval.
/// </summary>
public abstract class DynamicPeriodicSource : IPortSource
{
	protected DynamicPeriodicSource(TimeSpan interval)
	{
		Interval = interval;
	}

	/// <summary>
	/// Time between calls of GetData; a new value applies to the next ListenToData.
	/// </summary>
	public TimeSpan Interval { get; set; }

	/// <summary>
	/// The first data comes one Interval after subscription.
	/// </summary>
	public IObservable<IEnumerable<byte>> ListenToData(IScheduler? scheduler = null)
	{
		return Observable.Interval(Interval, scheduler ?? DefaultScheduler.Instance).Select(_ => GetData());
	}

	/// <summary>
	/// The bytes to send for one period; empty when there is nothing to send.
	/// </summary>
	protected abstract IEnumerable<byte> GetData();

	public abstract string DescriptionString { get; }
}
