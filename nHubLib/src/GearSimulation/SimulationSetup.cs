using nHubLib.USBComms;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace nHubLib.GearSimulation;

/// <summary>
/// The simulations chosen for each port, and the subscriptions that send their data to the device.
/// </summary>
public class SimulationSetup
{
	public void AddSimulator(PortIndex portIndex, IPortSource source)
	{
		_simulations.Add(new SimulationEntry { PortIndex = portIndex, Source = source });
	}

	public IEnumerable<SimulationEntry> SimulatorsOnPort(PortIndex portIndex) => _simulations.Where(s => s.PortIndex == portIndex).ToList();

	/// <summary>
	/// index counts only the simulations on portIndex, in the order SimulatorsOnPort gives them.
	/// </summary>
	public bool TryRemoveSimulationOnPort(PortIndex portIndex, int index)
	{
		var onPort = SimulatorsOnPort(portIndex).ToList();
		if (index < 0 || index >= onPort.Count)
		{
			return false;
		}
		return _simulations.Remove(onPort[index]);
	}

	/// <summary>
	/// Drops the previous subscriptions, then sends each simulation's data to its port; periods
	/// with no data send nothing.
	/// </summary>
	public void Activate(IConnectionManager connectionManager)
	{
		_subscriptions.Dispose();
		var device = new nHubDevice(connectionManager);
		_subscriptions = new CompositeDisposable(_simulations.Select(simulation => simulation.Source.ListenToData()
			.Select(data => data.ToArray())
			.Where(data => data.Length > 0)
			.Subscribe(data => device.TransmitData(simulation.PortIndex, data))));
	}

	private readonly List<SimulationEntry> _simulations = [];
	private IDisposable _subscriptions = Disposable.Empty;
}
