/*
 * Base of every command of the WPF parts. It logs under the command's own type, runs DoExecute when
 * the command is executed, and re-raises CanExecuteChanged on request, on the UI thread when one is
 * running. ListenOn and ListenOnValidationErrors tie that re-query to a property of a view model or
 * to its validation errors; both return the command so calls can be chained.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Wpf.Core.Expressions;
using log4net;

namespace Brimeto.Rw.Wpf.Core.Commands;

public abstract class CommandBase : ICommand, INotifyPropertyChanged
{
    protected CommandBase(string name = null)
    {
        Name = string.IsNullOrEmpty(name) ? GetType().Name : name;
        Logger = LogManager.GetLogger(GetType());
    }

    protected ILog Logger { get; }

    public string Name { get; }

    public KeyGesture KeyGesture { get; protected set; }

    public event EventHandler CanExecuteChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    public virtual bool CanExecute(object parameter) => true;

    public void Execute(object parameter)
    {
        Logger.Debug("Execute " + Name);
        DoExecute(parameter);
    }

    protected abstract void DoExecute(object parameter);

    public void RaiseCanExecuteChanged()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
            return;
        }

        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Re-queries CanExecute whenever the given property of the view model changes.
    /// </summary>
    public CommandBase ListenOn<TVm, TProp>(TVm viewModel, Expression<Func<TVm, TProp>> property)
    {
        string propertyName = ExpressionHelper.GetPropertyName(property);
        if (viewModel is INotifyPropertyChanged notifier)
        {
            notifier.PropertyChanged += (_, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                {
                    RaiseCanExecuteChanged();
                }
            };
        }

        return this;
    }

    /// <summary>
    /// Re-queries CanExecute whenever the validation errors of the view model change.
    /// </summary>
    public CommandBase ListenOnValidationErrors(INotifyDataErrorInfo viewModel)
    {
        if (viewModel != null)
        {
            viewModel.ErrorsChanged += (_, _) => RaiseCanExecuteChanged();
        }

        return this;
    }

    /// <summary>
    /// Raised when the licensed modules change: the licence client starts or is released.
    /// </summary>
    public static event EventHandler AppArmorChanged;

    public static void RaiseAppArmorChanged() => AppArmorChanged?.Invoke(null, EventArgs.Empty);

    /// <summary>
    /// Re-queries CanExecute whenever the licensed modules change.
    /// </summary>
    public CommandBase ListenToAppArmorChanges()
    {
        AppArmorChanged += (_, _) => RaiseCanExecuteChanged();
        return this;
    }

    /// <summary>
    /// Whether the command applies to its target at all; commands that can tell override it.
    /// </summary>
    public virtual bool IsApplicable => true;
}
