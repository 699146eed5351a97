/*
 * Stand-in for the analytics SDK (TCPAnalyticsSDK), which no registry serves: every event is
 * accepted and dropped, so nothing leaves the machine.
 */
using TCPAnalyticsSDK.src.model;

namespace TCPAnalyticsSDK
{
    public static class TCPAnalytics
    {
        public static void SendInitEvent(string name, GAParameters parameters)
        {
        }

        public static void SendMethodEvent(string name, GAParameters parameters)
        {
        }

        public static void SendExceptionEvent(string name, ExceptionParameters parameters)
        {
        }
    }
}
