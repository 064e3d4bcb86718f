namespace nHubLib.GearSimulation;

/// <summary>
/// A periodic source that plays back lines of Text, which the line replay form edits.
/// </summary>
public abstract class ReplaySimulator : DynamicPeriodicSource
{
	protected ReplaySimulator(TimeSpan interval) : base(interval)
	{
	}

	public abstract string[] Text { get; set; }
}
