/*
 * A masked text box that reports mask errors through an ErrorProvider that the caller assigns.
 * Rejected keystrokes get a message chosen from the rejection hint. Text changes and type
 * validation recompute the error from whether the mask is complete. IsRequired decides whether
 * empty text counts as an error. Until ErrorProvider is set, every handler returns without doing
 * anything.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ValraVan.Core.UI.Resources;

namespace ValraVan.Core.UI
{
    public class MaskedTextBoxWithErrorProvider : MaskedTextBox
    {
        public MaskedTextBoxWithErrorProvider()
        {
            // A non-null ValidatingType makes the control raise TypeValidationCompleted when it
            // validates, which feeds UpdateErrorState.
            this.ValidatingType = typeof(object);
            this.AsciiOnly = true; // Only allow Ascii characters for input
            this.HidePromptOnLeave = true; // Hide the prompt characters when the control loses focus
            // Fields are optional by default, so empty text shows no error.
            this.IsRequired = false;
            this.MaskInputRejected += OnMaskInputRejected;
            this.TypeValidationCompleted += OnTypeValidationCompleted;
            this.TextChanged += OnTextChanged;
        }

        public bool IsRequired { get; set; }

        /// <summary>
        /// Must be assigned from outside; the control never creates one.
        /// </summary>
        public ErrorProvider ErrorProvider { get; set; }

        private void OnMaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {
            if (ErrorProvider == null)
            { return; }

            // Show the appropriate error message.
            string error = null;
            // For an optional, empty box, error stays null, so SetError clears any earlier message
            // instead of showing one.
            if (IsRequired || !String.IsNullOrEmpty(this.Text))
            {
                switch (e.RejectionHint)
                {
                    case MaskedTextResultHint.AlphanumericCharacterExpected:
                        error = Resources.MaskedTextBoxWithErrorProvider.AlphanumericCharacterExpected;
                        break;
                    case MaskedTextResultHint.AsciiCharacterExpected:
                        error = Resources.MaskedTextBoxWithErrorProvider.AsciiCharacterExpected;
                        break;
                    case MaskedTextResultHint.DigitExpected:
                        error = Resources.MaskedTextBoxWithErrorProvider.DigitExpected;
                        break;
                    case MaskedTextResultHint.LetterExpected:
                        error = Resources.MaskedTextBoxWithErrorProvider.LetterExpected;
                        break;
                    case MaskedTextResultHint.SignedDigitExpected:
                        error = Resources.MaskedTextBoxWithErrorProvider.SignedDigitExpected;
                        break;
                    default:
                        error = Resources.MaskedTextBoxWithErrorProvider.InvalidInput;
                        break;
                }
            }

            // Set the error.
            ErrorProvider.SetError(this, error);
        }

        /// <summary>
        /// Both this handler and OnTextChanged re-evaluate the same rule, so a rejection message
        /// from a keystroke is replaced at the next text change.
        /// </summary>
        private void OnTypeValidationCompleted(object sender, TypeValidationEventArgs e)
        {
            UpdateErrorState();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            UpdateErrorState();
        }

        private void UpdateErrorState()
        {
            // Clear the error, if any, if the control is valid.
            if (ErrorProvider == null)
            { return; }
            // A complete mask always clears the error. An incomplete one is an error unless the
            // box is optional and empty. For example, a required "00" mask holding only "1" shows
            // MaskNotCompleted.
            if (MaskCompleted)
            {
                ErrorProvider.SetError(this, null);
            }
            else
            {
                if (IsRequired == false && String.IsNullOrEmpty(Text))
                {
                    ErrorProvider.SetError(this, null);
                }
                else
                {
                    ErrorProvider.SetError(this, Resources.MaskedTextBoxWithErrorProvider.MaskNotCompleted);
                }
            }
        }
    }
}
