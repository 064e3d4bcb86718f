using System.ComponentModel;
using System.Reflection;

namespace nHubLib.GearSimulation;

/// <summary>
/// A kind of simulator the user can add to a port.
/// </summary>
public class SimulatorLibraryEntry
{
	public SimulatorLibraryEntry(Type simulatorClassType)
	{
		SimulatorClassType = simulatorClassType;
	}

	public Type SimulatorClassType { get; }

	/// <summary>
	/// A new instance, through the type's parameterless constructor.
	/// </summary>
	public IPortSource CreateSimulator() => (IPortSource)Activator.CreateInstance(SimulatorClassType)!;

	/// <summary>
	/// The type's [Description], or its name when it has none.
	/// </summary>
	public static string GetDescription(Type type) => type.GetCustomAttribute<DescriptionAttribute>()?.Description ?? type.Name;

	public override string ToString() => GetDescription(SimulatorClassType);
}
