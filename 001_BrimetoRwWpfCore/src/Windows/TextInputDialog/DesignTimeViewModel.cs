/*
 * Holds fixed sample title, message and text, some with line breaks, for the design-time
 * DataContext named in the dialog markup.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    internal class DesignTimeViewModel : TextInputViewModel
    {
        public DesignTimeViewModel()
        {
            Title = "Design Title";
            Message = "Hey user, go go gadgeto? I'm typing a really long question here, because we're not on \r\nthe \r\npony stable.";
            Text = "Oh my! Really? Why not? Uh uh\r\nhuuu.";
        }
    }
}
