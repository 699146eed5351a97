/*
 * Stand-in for the analytics SDK (TCPAnalyticsSDK): the event parameters its callers fill in.
 */
namespace TCPAnalyticsSDK.src.model
{
    public class GAParameters
    {
        public string ProductName { get; set; }
        public string ClientName { get; set; }
        public string ClientVersion { get; set; }
        public string ApplicationId { get; set; }
    }

    public class ExceptionParameters : GAParameters
    {
        public ExceptionParameters(GAParameters parameters)
        {
            ProductName = parameters.ProductName;
            ClientName = parameters.ClientName;
            ClientVersion = parameters.ClientVersion;
            ApplicationId = parameters.ApplicationId;
        }

        public string ExceptionMessage { get; set; }
    }
}
