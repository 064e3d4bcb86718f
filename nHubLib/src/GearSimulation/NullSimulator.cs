using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Do-Nothing simulator
/// </summary>
[Description("Simulation Disabled")]
public class NullSimulator : FixedPeriodicSource
{
	/// <summary>
	/// One second interval period
	/// </summary>
	public NullSimulator() : base("", TimeSpan.FromSeconds(1))
	{
	}

}
