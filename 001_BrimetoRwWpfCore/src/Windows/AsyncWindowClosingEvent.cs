/*
 * Lets a window run asynchronous work before it closes. The first close request is held back; when
 * ShowExitQuestion is set the user is asked first, and a "No" keeps the window open. Then the
 * registered method runs to its end (a failure is logged) and the window closes for real.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using log4net;

namespace Brimeto.Rw.Wpf.Core.Windows;

public static class AsyncWindowClosingEvent
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(AsyncWindowClosingEvent));

    public static bool ShowExitQuestion { get; set; } = true;

    public static void RegisterAsyncClosingMethod(Window window, Func<object, Task> closingAsync)
    {
        bool running = false;
        bool done = false;

        window.Closing += async (sender, e) =>
        {
            if (done)
                return;

            e.Cancel = true;
            if (running)
                return;

            if (ShowExitQuestion
                && Dialogs.Show("Do you want to exit?", window.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, window) != MessageBoxResult.Yes)
                return;

            running = true;
            try
            {
                await closingAsync(sender);
            }
            catch (Exception ex)
            {
                Logger.Error("Closing " + window.Title + " failed", ex);
            }
            finally
            {
                running = false;
            }

            done = true;
            window.Close();
        };
    }
}
