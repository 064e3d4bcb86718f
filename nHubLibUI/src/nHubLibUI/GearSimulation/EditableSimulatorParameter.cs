/*
 * Exposes a SimulatorParameter's properties for binding, and writes text typed into an attached
 * TextBox back to the parameter as a value of the parameter's own type.
 */
using System;
using System.Windows.Controls;
using nHubLib.GearSimulation;

namespace nHubLibUI.GearSimulation;

public class EditableSimulatorParameter
{
    TextBox? _textBox;
    readonly SimulatorParameter _parameter;

    public string PropertyName => _parameter.PropertyName;
    public Type PropertyType => _parameter.PropertyType;
    public string Description => _parameter.Description;
    public object? Value
    {
        get => _parameter.Value;
        set => _parameter.Value = value;
    }

    public string Units => _parameter.Units;
    public SimulatorParameter Parameter => _parameter;

    public EditableSimulatorParameter(SimulatorParameter parameter)
    {
        _parameter = parameter;
    }

    /// <summary>
    /// Call SetTextBox first; with no TextBox attached the stored value ends up null.
    /// </summary>
    public void UpdateValueFromTextBox()
    {
        try
        {
            // Text that cannot be converted, such as "abc" for a numeric type, makes ChangeType
            // throw, and the catch then stores null instead of leaving the old value.
            _parameter.Value = Convert.ChangeType(_textBox?.Text, _parameter.PropertyType);
        }
        catch
        {
            _parameter.Value = null;
        }
    }

    public void SetTextBox(TextBox textBox)
    {
        _textBox = textBox;
    }
}
