/*
 * Reads values from an Execution's protobuf input and output parameter lists by name, and sorts
 * execution statuses into active and finished.
 */
using System;
using System.Linq;
using Google.Protobuf.Collections;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal
{
    internal static class ExecutionExtensions
    {
        /// <summary>
        /// Waiting, Scheduled and InProgress count as active. Fail, Complete, Canceled and any
        /// unlisted value do not. SeuratUploadCollections uses this to choose which jobs count
        /// toward combined progress.
        /// </summary>
        internal static bool IsActiveStatus(this ExecutionStatus s)
        {
            return s switch
            {
                ExecutionStatus.Waiting => true,
                ExecutionStatus.Scheduled => true,
                ExecutionStatus.InProgress => true,
                ExecutionStatus.Fail => false,
                ExecutionStatus.Complete => false,
                ExecutionStatus.Canceled => false,
                _ => false
            };
        }

        public static string GetBrimetoConnectProjectId(this Execution e)
        {
            return GetString(e.InputParameters, BrimetoSeuratUploadRequest.Input.BrimetoConnectProjectId.Name);
        }

        public static string GetUploadPointCloudName(this Execution e)
        {
            return GetString(e.InputParameters, BrimetoSeuratUploadRequest.Input.PointCloudName.Name);
        }

        public static Uri GetViewInConnectUri(this Execution e)
        {
            var uri = GetString(e.OutputParameters, BrimetoSeuratUploadRequest.Output.ConnectUri.Name);
            // A missing or empty value gives null. A non-empty value that is not a valid absolute
            // URI makes the Uri constructor throw UriFormatException.
            return string.IsNullOrEmpty(uri) ? null : new Uri(uri);
        }

        private static string GetString(RepeatedField<Parameter> parameters, string parameterName)
        {
            // Takes the first parameter with that name. A missing parameter gives null.
            var parameter = parameters.FirstOrDefault(w => w.Name == parameterName);
            return parameter?.StringValue;
        }
    }
}
