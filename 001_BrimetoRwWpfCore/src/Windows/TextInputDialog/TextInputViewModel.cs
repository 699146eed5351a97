/*
 * Holds the dialog's title, message, text and return-key flag, and each raises PropertyChanged
 * only on a real change. Validation uses the validator given to the constructor, which the base
 * class obtains through Validator(). The shorter constructors fall back to TextInputValidator.
 * OkCommand does nothing when executed and only keeps OK enabled while HasErrors is false.
 */
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    public class TextInputViewModel : ValidatableViewModelBase<TextInputViewModel>
    {
        private readonly IValidator<TextInputViewModel> _validator;
        private string? _title;
        private string? _message;
        private string? _text;
        private bool _textBoxAcceptsReturn;
        private ICommand? _okCommand;

        /// <summary>
        /// Chains to the two-argument constructor, so title and message are null and
        /// TextInputValidator applies.
        /// </summary>
        public TextInputViewModel()
            : this(null, null)
        {
            
        }
        
        public TextInputViewModel(string? title, string? message)
            : this(title, message, new TextInputValidator())
        {
            
        }
        
        public TextInputViewModel(string? title, string? message, IValidator<TextInputViewModel> validator)
        {
            _validator = validator;
            Title = title;
            Message = message;
        }

        public string? Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged();
            }
        }
        
        public string? Message
        {
            get => _message;
            set
            {
                if (_message == value)
                    return;

                _message = value;
                OnPropertyChanged();
            }
        }

        public string? Text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged();
            }
        }

        public bool TextBoxAcceptsReturn
        {
            get => _textBoxAcceptsReturn;
            set
            {
                if (_textBoxAcceptsReturn == value)
                    return;

                _textBoxAcceptsReturn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The base class asks for the validator here, so the instance passed to the constructor
        /// decides what counts as an error.
        /// </summary>
        protected override IValidator<TextInputViewModel> Validator()
        {
            return _validator;
        }

        /// <summary>
        /// Created on first access and cached in _okCommand; its empty execute action leaves
        /// closing the dialog to the window's click handler.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(
            _ => {}, 
            OkCanExecute, 
            nameof(OkCommand)).
            ListenOnValidationErrors(this));

        private bool OkCanExecute(object? parameter)
        {
            return !HasErrors;
        }
    }
}
