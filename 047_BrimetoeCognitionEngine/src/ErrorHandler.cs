/*
 * Turns the integer status codes returned by native engine calls into managed exceptions. Each
 * wrapper either passes a returned code to ValidateResult or hands the native function and its
 * arguments to a RunAndValidate overload, which invokes it and then validates the result. A cancel
 * code becomes OperationCanceledException. Any other nonzero code becomes an ECognitionException
 * whose message is read from the engine's last-error text right after the failing call.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    internal static class ErrorHandler
    {
        #region Superior native api error handler
        /// <summary>
        /// Status codes: zero means success and two means the run was canceled. Every other value
        /// is treated as an error.
        /// </summary>
        private const int m_eCognitionResultOk = 0;
        private const int m_eCognitionResultCancel = 2;

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr eCog_LastGetErrorText();

        /// <summary>
        /// Reads the engine's last error string as ANSI and throws it. It never returns normally,
        /// so ValidateResult needs nothing after the call.
        /// </summary>
        private static void HandleECognitionError()
        {
            throw new ECognitionException(Marshal.PtrToStringAnsi(eCog_LastGetErrorText()));
        }
        #endregion


        #region Run native api calls and validate result
        public static void ValidateResult(int result)
        {
            // Cancellation is tested before the generic error path, so a canceled run surfaces as
            // OperationCanceledException, which callers can tell apart from engine errors.
            if (result == m_eCognitionResultCancel)
            {
                throw new OperationCanceledException("Execution canceled.");
            }

            if (result != m_eCognitionResultOk)
            {
                HandleECognitionError();
            }
        }

        /// <summary>
        /// The overloads differ only in arity, and a native method group with matching parameter
        /// types converts to the Func. For example, RunAndValidate(eCog_vector_addAttributeDef,
        /// ptr, name, type) calls the three-argument native function and throws if it returns
        /// nonzero.
        /// </summary>
        public static void RunAndValidate(Func<int> f)
        {
            int result = f.Invoke();
            ValidateResult(result);
        }

        public static void RunAndValidate<T>(Func<T, int> f, T input)
        {
            int result = f.Invoke(input);
            ValidateResult(result);
        }

        public static void RunAndValidate<T1, T2>(Func<T1, T2, int> f, T1 input1, T2 input2)
        {
            int result = f.Invoke(input1, input2);
            ValidateResult(result);
        }

        public static void RunAndValidate<T1, T2, T3>(Func<T1, T2, T3, int> f, T1 input1, T2 input2, T3 input3)
        {
            int result = f.Invoke(input1, input2, input3);
            ValidateResult(result);
        }

        public static void RunAndValidate<T1, T2, T3, T4>(Func<T1, T2, T3, T4, int> f, T1 input1, T2 input2, T3 input3, T4 input4)
        {
            int result = f.Invoke(input1, input2, input3, input4);
            ValidateResult(result);
        }

        public static void RunAndValidate<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, int> f, T1 input1, T2 input2, T3 input3, T4 input4, T5 input5)
        {
            int result = f.Invoke(input1, input2, input3, input4, input5);
            ValidateResult(result);
        }

        public static void RunAndValidate<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, int> f, T1 input1, T2 input2, T3 input3, T4 input4, T5 input5, T6 input6)
        {
            int result = f.Invoke(input1, input2, input3, input4, input5, input6);
            ValidateResult(result);
        }
        #endregion
    }
}
