using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Navigator simulator, one BWC sentence every second: bearing and distance from Portsmouth Docks
/// to a waypoint at the Nab Tower
/// </summary>
[Description("Waypoint Simulator (BWC bearing and distance)")]
public class WaypointSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public WaypointSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
		//Location PortsmouthDocks
		_position = new GpsPosition(50.80583, -1.10770);
		_waypoint = new GpsPosition(50.66750, -0.95250);
	}

	protected override IEnumerable<byte> GetData()
	{
		DateTime dt = DateTime.UtcNow;
		// Great circle bearing and distance; a nautical mile is a minute of arc.
		const double toRadians = Math.PI / 180.0;
		var lat1 = _position.Latitude * toRadians;
		var lat2 = _waypoint.Latitude * toRadians;
		var dLong = (_waypoint.Longitude - _position.Longitude) * toRadians;
		var bearing = (Math.Atan2(Math.Sin(dLong) * Math.Cos(lat2), Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLong)) / toRadians + 360.0) % 360.0;
		var distance = Math.Acos(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(dLong)) / toRadians * 60.0;
		return NmeaSentence.MakeTxPacket($"GPBWC,{dt:HHmmss},{_waypoint.NmeaLatLong},{bearing:f1},T,,M,{distance:f2},N,NAB,A");
	}

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	readonly GpsPosition _position;
	readonly GpsPosition _waypoint;
}
