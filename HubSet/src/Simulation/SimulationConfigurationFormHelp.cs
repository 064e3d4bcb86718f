/*
 * Shows a modal setup dialog for a simulation entry and writes the confirmed values back to it.
 * Entries whose source is a ReplaySimulator get the line-replay form, and entries that expose
 * parameters get the parameter form. It returns true only when the user confirms the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using nHubLib;
using nHubLib.GearSimulation;

using nHubLibUI.GearSimulation;

namespace HubSet.Simulation
{
	public class SimulationConfigurationFormHelp
	{
		public static bool OpenConfigurationForm(Window owner, SimulationEntry simulation)
		{
			if (simulation.Source is ReplaySimulator)
				return ShowLineReplayForm(owner, simulation);

			var simParameters = simulation.GetParameters().ToList();

			if (simParameters.Any())
				return ShowParameterisedForm(owner, simulation, simParameters.Select((SimulatorParameter p) => new EditableSimulatorParameter(p)).ToList());

			// With no replay source and no parameters, no form is shown.
			return false;
		}

		private static bool ShowParameterisedForm(Window owner, SimulationEntry simEntry, List<EditableSimulatorParameter> parameters)
		{
			SimulatorSetupForm form = new SimulatorSetupForm()
			{
				Owner = owner
			};
			form.Title = $"{form.Title} {PortUtilities.GetPortName(simEntry.PortIndex)}";
			form.AddParameters(parameters);
			if (form.ShowDialog().GetValueOrDefault())
			{
				form.UpdateParameterValues(parameters);
				simEntry.UpdateParameters(parameters.Select((p) => p.Parameter).ToList());

				return true;
			}

			return false;
		}

		private static bool ShowLineReplayForm(Window owner, SimulationEntry simEntry)
		{
			var source = (ReplaySimulator)simEntry.Source;
			LineReplaySetupForm form = new LineReplaySetupForm();

			form.Owner = owner;
			form.Title = $"{form.Title} {PortUtilities.GetPortName(simEntry.PortIndex)}";
			// The cast truncates fractional milliseconds, so 250.7 ms shows as 250.
			form.lineTime.Text = ((int)source.Interval.TotalMilliseconds).ToString();
			form.lines.Text = string.Join(System.Environment.NewLine, source.Text);

			if (form.ShowDialog().GetValueOrDefault())
			{
				string text = form.lines.Text.Replace("<CR><LF>", "\r\n");
				// Splitting on both CR and LF with empty entries removed drops blank lines, so
				// "a\r\n\r\nb" yields ["a", "b"], each line trimmed.
				source.Text = text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select((string line) => line.Trim()).ToArray();
				// Non-numeric text keeps the previous Interval, but the method still returns true.
				if (int.TryParse(form.lineTime.Text, out int newInterval))
					source.Interval = System.TimeSpan.FromMilliseconds(newInterval);

				return true;
			}

			return false;
		}
	}
}
