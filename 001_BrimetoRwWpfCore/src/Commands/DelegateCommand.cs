/*
 * Synchronous command that relays execution to an Action and availability to an optional
 * predicate, and stores an optional key gesture. The two shorter constructors pass nulls to the
 * full one, and the name defaults to the creating member through CallerMemberName.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core.Commands;

/// <summary>
/// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. The default return value for the CanExecute method is 'true'.
/// </summary>
public class DelegateCommand : CommandBase
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public DelegateCommand(Action<object> execute, [CallerMemberName] string commandName = null)
        : this(execute, null, null, commandName)
    {
    }

    public DelegateCommand(Action<object> execute, Predicate<object> canExecute, [CallerMemberName] string commandName = null)
        : this(execute, canExecute, null, commandName)
    {
    }

    public DelegateCommand(Action<object> execute, Predicate<object> canExecute, KeyGesture keyGesture, [CallerMemberName] string commandName = null)
        : base(commandName)
    {
        // The action is required; a null throws at construction rather than on first use.
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
        KeyGesture = keyGesture;
    }

    [DebuggerStepThrough]
    public override bool CanExecute(object parameter)
    {
        // Without a predicate the command is always enabled.
        return _canExecute == null || _canExecute(parameter);
    }

    protected override void DoExecute(object parameter)
    {
        _execute(parameter);
    }
}
