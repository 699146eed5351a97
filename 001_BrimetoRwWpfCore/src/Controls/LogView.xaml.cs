/*
 * Shows the items of the DataContext as lines in a list box and keeps the view scrolled to the
 * newest entry. Once the list box is loaded, its inner ScrollViewer is found and scrolls to the
 * bottom whenever its content grows. Clicking a line copies its text to the clipboard and tells
 * the user.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// Interaction logic for LogView.xaml
/// </summary>
public partial class LogView
{
    public LogView()
    {
        this.InitializeComponent();
    }

    private void LogViewListBoxOnLoaded(object sender, RoutedEventArgs e)
    {
        ListBox listBox = (ListBox)sender;
        // The ScrollViewer only exists after the template is applied, so it is looked up on Loaded
        // rather than in the constructor.
        ScrollViewer? scrollViewer = FindScrollViewer(listBox);
        if (scrollViewer == null) return;
        scrollViewer.ScrollChanged += (o, args) =>
        {
            // Scrolls only when the content height grows, so scrolling by the user alone does not
            // jump the view.
            if (args.ExtentHeightChange > 0)
            {
                scrollViewer.ScrollToBottom();
            }
        };
    }

    // Function for finding the ScrollViewer object that
    // is in the ListBox's visual tree
    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        // Breadth-first search that checks the root first and returns the ScrollViewer nearest to
        // it, or null when the tree holds none.
        Queue<DependencyObject> q = new([root]);
        do
        {
            DependencyObject current = q.Dequeue();
            if (current is ScrollViewer viewer) return viewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                q.Enqueue(VisualTreeHelper.GetChild(current, i));
            }
        } while (q.Count > 0);

        return null;
    }

    private void TextBlock_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        // A null Text is replaced with an empty string before it is put on the clipboard.
        Clipboard.SetText(((TextBlock)sender).Text ?? string.Empty);
        Dialogs.Show("Message copied to your clipboard.", "Message Copied!",
            MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow);
    }
}
