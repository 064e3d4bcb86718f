/*
 * Dialog that builds one row per editable simulator parameter, each row holding a description
 * label, a text box and a units label. AddParameters must run before the dialog is shown so that
 * each parameter receives its text box. After the user accepts, UpdateParameterValues has each
 * parameter read its value back from that box.
 */
using System.Windows;
using System.Windows.Controls;
using nHubLibUI.GearSimulation;

namespace HubSet.Simulation;

public partial class SimulatorSetupForm : Window
{
    public SimulatorSetupForm()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    public void AddParameters(IEnumerable<EditableSimulatorParameter> parameters)
    {
        foreach (var parameter in parameters)
        {
            AddParameter(parameter);
        }
    }

    private void AddParameter(EditableSimulatorParameter parameter)
    {
        var row = new StackPanel() { Orientation = Orientation.Horizontal };
        row.Children.Add(new Label() { Content = parameter.Description, MinWidth = 150 });
        // A null Value shows as an empty box.
        var textBox = new TextBox() { Name = parameter.PropertyName, Text = parameter.Value?.ToString() ?? "", Width = 80, Margin = new Thickness(4) };
        // Handing the box to the parameter is what lets UpdateValueFromTextBox read it later.
        parameter.SetTextBox(textBox);
        row.Children.Add(textBox);
        row.Children.Add(new Label() { Content = parameter.Units });
        ParameterPanel.Children.Add(row);
    }

    public void UpdateParameterValues(List<EditableSimulatorParameter> parameters)
    {
        foreach (var parameter in parameters)
        {
            parameter.UpdateValueFromTextBox();
        }
    }
}
