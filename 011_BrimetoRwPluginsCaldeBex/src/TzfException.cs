/*
 * Turns a failing native TZF call into an exception whose message names the method, gives the code
 * both as a number and as its enum name, and appends any extra text; MethodReturnValue keeps the
 * code for callers.
 */
using System;
using Brimeto.Rw.Plugins.CaldeBex.Extern.Types;

namespace Brimeto.Rw.Plugins.CaldeBex
{
    public class TzfException : Exception
    {
        private TzfReturnValue _methodReturnValue;
        /// <summary>
        /// Any long is accepted; a code with no named enum member prints as digits in both places
        /// of the message.
        /// </summary>
        public TzfException(long returnValue, string method, string additionalInfo)
            : this((TzfReturnValue)returnValue, method, additionalInfo)
        {
        }
        public TzfException(TzfReturnValue returnValue, string method, string additionalInfo)
            : base(BuildMessage(returnValue, method, additionalInfo))
        {
            MethodReturnValue = returnValue;
        }
        public TzfReturnValue MethodReturnValue
        {
            get => _methodReturnValue;
            private set => _methodReturnValue = value;
        }

        private static string BuildMessage(TzfReturnValue returnValue, string method, string additionalInfo)
        {
            return $"Method {method} returned {(long)returnValue} ({returnValue}) {additionalInfo}";
        }
    }
}
