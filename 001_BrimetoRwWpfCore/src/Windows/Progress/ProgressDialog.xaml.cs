/*
 * Runs one piece of work, synchronous or asynchronous, on a thread-pool thread while this modal
 * window shows its progress, and closes the window when the work ends. A public constructor stores
 * the task and OnLoaded starts it. Progress reports come back through a Progress<ProgressInfo>
 * into the Message, IsIndeterminate and Progress properties that the XAML binds to. However the
 * work ends (normally, faulted or cancelled), CloseAction is posted to the dispatcher and sets
 * DialogResult. Until then a user close is refused and can only request cancellation. The window
 * must be shown with ShowDialog, because setting DialogResult on a window that is not modal
 * throws.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Windows.Progress;

public partial class ProgressDialog : Window, IDisposable
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("ProgressDialog");

    public static readonly DependencyProperty MessageProperty
        = DependencyProperty.Register(
            nameof(Message), typeof(string), typeof(ProgressDialog), new PropertyMetadata(string.Empty));
    
    public static readonly DependencyProperty IsIndeterminateProperty
        = DependencyProperty.Register(
            nameof(IsIndeterminate), typeof(bool), typeof(ProgressDialog), new PropertyMetadata(true));
    
    public static readonly DependencyProperty ProgressProperty
        = DependencyProperty.Register(
            nameof(Progress), typeof(int), typeof(ProgressDialog), new PropertyMetadata(0));

    /// <summary>
    /// Exactly one of the two task fields is set, depending on which public constructor was used;
    /// OnLoaded checks the asynchronous one first.
    /// </summary>
    private readonly IProgressTask _synchronousTask;
    private readonly IProgressAsyncTask _asynchronousTask;
    private readonly IProgress<ProgressInfo> _progressCallback;
    /// <summary>
    /// Its token is passed to the work. The Cancel button or a close attempt cancels it, and
    /// CloseAction reads it to tell a cancelled run from a completed one.
    /// </summary>
    private readonly CancellationTokenSource _cts;
    private Task _safeBackgroundTask;
    
    [Obsolete("Designer only")]
    public ProgressDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressDialog"/> class.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="task">The asynchronous Task to execute.</param>
    /// <param name="isCancellable">If <c>true</c>, a cancel button will be presented to stop the task early; by default it is not.</param>
    /// <param name="owner">The windows that will own this control.</param>
    public ProgressDialog(string title, IProgressAsyncTask task, bool isCancellable = false, Window owner = null)
        : this(title, isCancellable, owner)
    {
        _asynchronousTask = task ?? throw new ArgumentNullException(nameof(task));
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressDialog"/> class.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="task">The synchronous task to execute.</param>
    /// <param name="isCancellable">If <c>true</c>, a cancel button will be presented to stop the task early; by default it is not.</param>
    /// <param name="owner">The windows that will own this control.</param>
    public ProgressDialog(string title, IProgressTask task, bool isCancellable = false, Window owner = null)
        : this(title, isCancellable, owner)
    {
        _synchronousTask = task ?? throw new ArgumentNullException(nameof(task));
    }

    private ProgressDialog(string title, bool isCancellable, Window owner)
    {
        // Falls back to the application's main window so that CenterOwner placement has a window
        // to centre on.
        Owner = owner ?? Application.Current.MainWindow;
        Title = title;
        // CanCancel raises no change notification, so the Cancel button's IsEnabled binding only
        // ever sees the value set here.
        CanCancel = isCancellable;
        
        InitializeComponent();

        // The Progress<T> is created here on the UI thread, so it captures that synchronization
        // context and OnProgressChanged runs on the UI thread even though the work reports from
        // the thread pool.
        _progressCallback = new Progress<ProgressInfo>(OnProgressChanged);
        _cts = new CancellationTokenSource();
        
        Loaded += OnLoaded;
        Closing += OnClosing;
        Unloaded += OnUnloaded;
    }
    
    /// <summary>
    /// Holds whatever the work threw, or null. It is written on the worker thread before the close
    /// is posted, so callers read it after ShowDialog has returned false.
    /// </summary>
    public Exception Exception { get; private set; }

    /// <summary>
    /// The work starts only after Loaded, so the modal loop is already running when the posted
    /// CloseAction sets DialogResult.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (_asynchronousTask != null)
        {
            _safeBackgroundTask = Task.Run(SafeBackgroundWorkAsync);
        }
        else if (_synchronousTask != null)
        {
            _safeBackgroundTask = Task.Run(SafeBackgroundSynchronousWork);
        }
    }

    private async Task SafeBackgroundWorkAsync()
    {
        try
        {
            Logger.Debug("running async task...");
            // ConfigureAwait(false) keeps the continuation off the UI thread; nothing after the
            // await touches the UI except through the dispatcher.
            await _asynchronousTask.RunAsync(_progressCallback, _cts.Token).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any exception, including an OperationCanceledException from honoured cancellation,
            // is stored rather than rethrown, so the background Task itself never faults.
            Logger.Warn("asynchronous task faulted", e);
            Exception = e;
        }
        finally
        {
            Dispatcher?.BeginInvoke(new Action(CloseAction));
        }
    }
    
    private void SafeBackgroundSynchronousWork()
    {
        try
        {
            Logger.Debug("running synchronous task...");
            _synchronousTask.Run(_progressCallback, _cts.Token);
        }
        catch (Exception e)
        {
            Logger.Warn("Task faulted", e);
            Exception = e;
        }
        finally
        {
            Dispatcher?.BeginInvoke(new Action(CloseAction));
        }
    }

    /// <summary>
    /// Keeps the bar's mode in step with each report. In determinate mode the bar only moves
    /// forward unless the message also changes: at 40, a report of 30 with the same message is
    /// ignored, while 30 with a new message sets 30. The message is always taken, even when it is
    /// null.
    /// </summary>
    private void OnProgressChanged(ProgressInfo progressInfo)
    {
        if (progressInfo.IsIndeterminate != IsIndeterminate)
        {
            IsIndeterminate = progressInfo.IsIndeterminate;
        }

        if (!progressInfo.IsIndeterminate)
        {
            if (progressInfo.Progress > Progress || progressInfo.Message != Message)
            {
                Logger.InfoFormat("{0,3}% {1}", progressInfo.Progress, progressInfo.Message);
                Progress = progressInfo.Progress;
            }
        }

        Message = progressInfo.Message;
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        Logger.DebugFormat("Task '{0}' cancellation requested...", Title);
        _cts.Cancel();
    }

    /// <summary>
    /// Runs on the UI thread. The result is true only when the work returned without an exception
    /// and no cancellation was requested. Setting DialogResult closes the modal window, which
    /// raises Closing again, now with a value set.
    /// </summary>
    private void CloseAction()
    {
        var cancelled = _cts.IsCancellationRequested;
        DialogResult = Exception == null && !cancelled;
        Logger.DebugFormat("Task '{0}' {1} with DialogResult={2}", Title, cancelled ? "cancelled" : "ended",  DialogResult);
    }

    private void OnClosing(object sender, CancelEventArgs args)
    {
        // If the dialog result is already set, we're closing because the background task is
        // finished. We shouldn't need to do anything, and just let closing proceed as intended.
        if (DialogResult.HasValue)
        {
            return;
        }

        // We can only close early if the task is cancellable
        if (CanCancel)
        {
            Logger.DebugFormat("Task '{0}' closing requested...", Title);
            _cts.Cancel();
        }
        
        // Otherwise, we just ignore the call to close, as the task is still running. The complimenting close
        // action will be called after the tasks return.
        args.Cancel = true;
    }

    /// <summary>
    /// Unloaded follows the close, so disposing here releases the token source and the background
    /// task once the window is gone.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Logger.DebugFormat("Task '{0}' unloaded", Title);
        Dispose();
    }

    public bool CanCancel { get; }

    public string Message
    {
        get => (string) GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public bool IsIndeterminate
    {
        get => (bool) GetValue(IsIndeterminateProperty);
        set => SetValue(IsIndeterminateProperty, value);
    }

    public int Progress
    {
        get => (int) GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cts.Dispose();
            if (_safeBackgroundTask?.IsCompleted == true) _safeBackgroundTask.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
