/*
 * Wraps an asynchronous delegate as a command that reports itself non-executable while a run is in
 * progress, re-raising CanExecuteChanged when a run starts and ends.
 */
using System;
using System.Threading.Tasks;
using Serilog;

namespace nHubLib.Utilities;

public class AsyncDelegateCommand : DelegateCommand
{
    bool _isRunning;
    readonly Func<Task> _execute;

    public AsyncDelegateCommand(Func<Task> execute, Func<bool>? canExecute = null) : base(delegate { }, canExecute)
    {
        _execute = execute;
    }

    public override bool CanExecute(object? parameter)
    {
        return !_isRunning && base.CanExecute(parameter);
    }

    public override async void Execute(object? parameter)
    {
        try
        {
            _isRunning = true;
            RaiseCanExecuteChanged();

            // Exceptions from the awaited task are logged and not rethrown, because an async void
            // method has no caller to observe them; the finally block always re-enables the
            // command.
            await _execute();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in background task");
        }
        finally
        {
            _isRunning = false;
            RaiseCanExecuteChanged();
        }
    }
}
