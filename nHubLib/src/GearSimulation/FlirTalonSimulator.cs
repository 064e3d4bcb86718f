using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// FLIR Talon camera simulator, one TLL sentence every second reporting the position of the
/// target the camera is tracking
/// </summary>
[Description("FLIR Talon Camera (TLL target position report)")]
public class FlirTalonSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public FlirTalonSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
		// Off Southsea, seen from Portsmouth Docks
		_target = new GpsPosition(50.77000, -1.08000);
	}

	protected override IEnumerable<byte> GetData()
	{
		DateTime dt = DateTime.UtcNow;
		// Target 01, tracking (T)
		return NmeaSentence.MakeTxPacket($"IITLL,01,{_target.NmeaLatLong},TALON,{dt:HHmmss},T,");
	}

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	readonly GpsPosition _target;
}
