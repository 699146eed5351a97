/*
 * Shows a localized title and message above one text box and returns the typed text through Text.
 * Every constructor puts a TextInputViewModel in DataContext. The markup binds the box to its Text
 * and the OK button to its OkCommand, so the button follows validation. The dialog closes with a
 * result only when OkButton_Click sets DialogResult.
 */
using System;
using System.Windows;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    public partial class TextInputDialog
    {
        public TextInputDialog()
        {
            InitializeComponent();
			DataContext = new TextInputViewModel();
        }
        
        public TextInputDialog(Window owner, string title, string message)
        {
            InitializeComponent();

            Owner = owner;
            
            // Title and message arrive as keys and are resolved through Localizer.
            DataContext = new TextInputViewModel(Localizer.Get(title), Localizer.Get(message));
        }
        
        public TextInputDialog(Window owner, string titleKey, string messageKey, IValidator<TextInputViewModel> validator)
        {
            InitializeComponent();

            Owner = owner;

            var title = Localizer.Get(titleKey);
            var msg = Localizer.Get(messageKey);
            DataContext = new TextInputViewModel(title, msg, validator);
        }

        /// <summary>
        /// Reading gives null when DataContext is not a TextInputViewModel, but writing then
        /// throws.
        /// </summary>
        public string? Text
        {
            get => (DataContext as TextInputViewModel)?.Text;
            set
            {
                if (DataContext is TextInputViewModel context)
                    context.Text = value;
                else
                    throw new InvalidOperationException();
            }
        }

        public string? Message => (DataContext as TextInputViewModel)?.Message;

        public bool TextBoxAcceptsReturn
        {
            get => (DataContext as TextInputViewModel)?.TextBoxAcceptsReturn ?? false;
            set
            {
                if (DataContext is TextInputViewModel context)
                    context.TextBoxAcceptsReturn = value;
                else
                    throw new InvalidOperationException();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var text = Textbox.Text;
            // Blank or whitespace-only text keeps the dialog open because DialogResult is not set.
            if (string.IsNullOrWhiteSpace(text))
            {
                Textbox.Text = text;
                return;
            }
            
            DialogResult = true;
        }

        /// <summary>
        /// Runs after rendering, so focus and selection land on a visible box and typing replaces
        /// any preset text.
        /// </summary>
        private void OnContentRendered(object? sender, EventArgs e)
        {
            Textbox.Focus();
            Textbox.SelectAll();
        }
    }
}
