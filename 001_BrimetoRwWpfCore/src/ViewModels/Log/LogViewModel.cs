/*
 * Collects log lines for a WPF view and accepts them from any thread. Each add is posted to the
 * dispatcher captured at construction, so the object should be created on the thread that owns the
 * bound view. Lines are added in the order the posts run.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Brimeto.Rw.Wpf.Core.ViewModels.Log
{
    public class LogViewModel
    {
        private readonly Dispatcher _dispatcher;

        public LogViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            Messages = new ObservableCollection<WpfLogMessage>();
        }
        public ObservableCollection<WpfLogMessage> Messages { get; }

        public void Append(string message)
        {
            Append(new WpfLogMessage(message));
        }

        public void Append(string message, System.Diagnostics.TraceLevel level)
        {
            Append(new WpfLogMessage(message, level));
        }

        public void Append(WpfLogMessage item)
        {
            _dispatcher.BeginInvoke(
                new System.Action(() => Messages.Add(item)));
        }
    }
}
