using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.ViewModels
{
  /// <summary>
  /// Async ValueTask event handler.
  /// </summary>
  /// <param name="sender">Sender.</param>
  /// <param name="eventArgs">Event args.</param>
  public delegate ValueTask AsyncEventHandler<in TEventArgs>(object? sender, TEventArgs eventArgs)
    where TEventArgs : System.EventArgs;
}
