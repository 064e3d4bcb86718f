/*
 * Defines a simulated data source for a port: ListenToData delivers byte chunks as an observable
 * stream, and the JSON attributes let a saved configuration record which concrete simulator was
 * chosen.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Text.Json.Serialization;

namespace nHubLib.GearSimulation;

/// <summary>
/// Each registration writes its discriminator string into the JSON; a concrete source without an
/// entry here cannot be serialized or read back through this interface.
/// </summary>
[JsonDerivedType(typeof(ConstantCourseGpsSimulator), "ConstantCourseGpsSimulator")]
[JsonDerivedType(typeof(SimpleGpsSimulator), "SimpleGpsSimulator")]
[JsonDerivedType(typeof(LineReplaySimulator), "LineReplaySimulator")]
[JsonDerivedType(typeof(FixedPeriodicSource), "FixedPeriodicSource")]
[JsonDerivedType(typeof(FlirTalonSimulator), "FlirTalonSimulator")]
[JsonDerivedType(typeof(NullSimulator), "NullSimulator")]
[JsonDerivedType(typeof(NmeaReplaySimulator), "NmeaReplaySimulator")]
[JsonDerivedType(typeof(GpsAndHeadingSimulator), "GpsAndHeadingSimulator")]
[JsonDerivedType(typeof(RadarSimulator), "RadarSimulator")]
[JsonDerivedType(typeof(MovingRadarSimulator), "MovingRadarSimulator")]
[JsonDerivedType(typeof(ThalesHdtSimulator), "ThalesHdtSimulator")]
[JsonDerivedType(typeof(VesselSpeedSimulator), "VesselSpeedSimulator")]
[JsonDerivedType(typeof(WaypointSimulator), "WaypointSimulator")]
[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)]
public interface IPortSource
{
	/// <summary>
	/// The scheduler is optional, so callers may pass null and leave the timing to each
	/// implementation.
	/// </summary>
	IObservable<IEnumerable<byte>> ListenToData(IScheduler? scheduler = null);

	[JsonIgnore]
	string DescriptionString { get; }
}
