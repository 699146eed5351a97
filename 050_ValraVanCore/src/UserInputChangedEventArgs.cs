/*
 * Carries two flags telling listeners whether the user's input is valid and whether it is
 * complete.
 */
using System;

namespace ValraVan.Core
{
    public class UserInputChangedEventArgs : EventArgs
    {
        public UserInputChangedEventArgs(bool inputIsValid, bool inputIsComplete)
        {
            InputIsValid = inputIsValid;
            InputIsComplete = inputIsComplete;
        }

        public bool InputIsValid { get; set; }
        public bool InputIsComplete { get; set; }
    }
}
