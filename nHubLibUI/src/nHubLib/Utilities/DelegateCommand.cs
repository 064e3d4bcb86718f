using System;
using System.Reflection;
using System.Windows.Input;

namespace nHubLib.Utilities;

/// <summary>
/// An ICommand that runs an action, enabled while the optional predicate allows it (always, without one).
/// </summary>
public class DelegateCommand : ICommand
{
    readonly Action _execute;
    readonly Func<bool>? _canExecute;
    EventHandler? _canExecuteChanged;

    public DelegateCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    /// <summary>
    /// Under WPF the commands are also asked again whenever the CommandManager suggests it (after
    /// input), as views whose predicates read a selection expect.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add
        {
            _canExecuteChanged += value;
#if WINDOWS
            CommandManager.RequerySuggested += value;
#endif
        }
        remove
        {
            _canExecuteChanged -= value;
#if WINDOWS
            CommandManager.RequerySuggested -= value;
#endif
        }
    }

    public virtual bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public virtual void Execute(object? parameter) => _execute();

    public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Raises CanExecuteChanged on every DelegateCommand property of the object, so bound controls
    /// re-read their enabled state after a change the predicates depend on.
    /// </summary>
    public static void UpdateCommands(object owner)
    {
        foreach (var property in owner.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (typeof(DelegateCommand).IsAssignableFrom(property.PropertyType)
                && property.GetValue(owner) is DelegateCommand command)
            {
                command.RaiseCanExecuteChanged();
            }
        }
    }
}
