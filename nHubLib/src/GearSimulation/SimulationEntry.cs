using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Serialization;

namespace nHubLib.GearSimulation;

/// <summary>
/// Runtime information about a GEAR simulated source, which PortIndex it
/// produces data for, and with what source.
/// </summary>
[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)]
public class SimulationEntry
{
	/// <summary>
	/// Port for source output
	/// </summary>
	public PortIndex PortIndex { get; set; }
	/// <summary>
	/// Source of data for port
	/// </summary>
	public IPortSource Source { get; set; } = null!;
	/// <summary>
	/// Source type decription
	/// </summary>
		
	[JsonIgnore]
	public string DescriptionString => Source.DescriptionString;

	/// <summary>
	/// Enumerator returning editable parameters, if any, of simulation source
	/// </summary>
	/// <returns></returns>
	public IEnumerable<SimulatorParameter> GetParameters()
	{
		// Only public instance properties marked with EditableParameterAttribute are offered; the
		// current value is read from the live source.
		var properties = Source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

		foreach (var property in properties)
		{
			if (property.GetCustomAttribute<EditableParameterAttribute>() is { } attr)
			{
				yield return new SimulatorParameter(property.Name, property.PropertyType, attr.Description, property.GetValue(Source), attr.Units);
			}
		}
	}
	public override string ToString() => DescriptionString;

	/// <summary>
	/// If simulation instance includes parameters, the user may update those
	/// parameters, this function updates the source instance with those parameters.
	/// </summary>
	/// <param name="parameters"></param>
	public void UpdateParameters(List<SimulatorParameter> parameters)
	{
		// Any public instance property whose name matches a parameter is set, whether or not it
		// carries the editable attribute; parameters with no matching property are ignored.
		var properties = Source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
		foreach(var property in properties)
		{
			var parameter = parameters.Find(x => x.PropertyName == property.Name);
			if (parameter != null)
			{
				// The value is assigned as is, so its type must match the property type or
				// SetValue throws.
				property.SetValue(Source,parameter.Value);
			}
		}
	}
}
