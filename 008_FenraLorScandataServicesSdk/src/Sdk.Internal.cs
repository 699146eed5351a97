/*
 * Defines the event argument types for an HTTP pipeline's hooks. One is raised before a request
 * and carries the client, address, method and a factory that builds the request message. One
 * follows a response, which may be null. One is raised when an attempt throws and carries the
 * attempt number and its timeout.
 */
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Web;
using Azure.Core;
using Azure.Core.Serialization;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.DataMovement;
using Azure.Storage.DataMovement.Blobs;
using Microsoft.Extensions.Logging;
using FenraLor.ScandataServices.Sdk.Inner;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    public class RequestEventArgs : EventArgs
    {
        /// <summary>
        /// Creator is a factory rather than a built message, so a fresh HttpRequestMessage can be
        /// made for each send, since one instance cannot be sent twice. Its result may be null.
        /// </summary>
        public RequestEventArgs(HttpClient sender, string uri, HttpMethod method, Func<HttpRequestMessage?> creator)
        {
            Sender = sender;
            Uri = uri;
            Method = method;
            Creator = creator;
        }

        public HttpClient Sender { get; }
        public string Uri { get; }
        public HttpMethod Method { get; }
        public Func<HttpRequestMessage?> Creator { get; }
    }

    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(HttpRequestMessage request, HttpClient sender, HttpResponseMessage? response)
        {
            Request = request;
            Sender = sender;
            Response = response;
        }

        public HttpRequestMessage Request { get; }
        public HttpClient Sender { get; }
        /// <summary>
        /// Null when there is no response message for the request.
        /// </summary>
        public HttpResponseMessage? Response { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// The attempt number and its timeout describe the attempt that failed, so a handler can
        /// weigh how many tries have already been made.
        /// </summary>
        public ExceptionEventArgs(HttpRequestMessage request, HttpClient sender, int attempt, TimeSpan attemptTimeout,
            Exception exception)
        {
            Request = request;
            Sender = sender;
            Attempt = attempt;
            AttemptTimeout = attemptTimeout;
            Exception = exception;
        }

        public HttpRequestMessage Request { get; }
        public HttpClient Sender { get; }
        public int Attempt { get; }
        public TimeSpan AttemptTimeout { get; }
        public Exception Exception { get; }

        /// <summary>
        /// This is the only settable member, so it is the one way a handler can pass a decision
        /// back to the code that raised the event. What extending does is decided there.
        /// </summary>
        public bool ExtendTimeout { get; set; }
    }
}
