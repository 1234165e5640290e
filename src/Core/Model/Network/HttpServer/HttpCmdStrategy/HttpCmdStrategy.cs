/*
 * Base for a single HTTP command. It holds the request, response, callbacks, timeout and failover
 * settings, and guards execution with a small state machine. Callers set Request once, may call
 * SetFailover and adjust Timeout, then call Execute, which atomically moves the state from
 * Constructed to Executing before handing control to the subclass's Start. Subclasses supply the
 * transport through Start and Abort. They can use WrappException to turn disposal, decompression
 * and JSON errors into WebExceptions, which IsWarnException then treats as warnings rather than
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.HttpServer.Failover;

using Json.Core;

using Zlib;

namespace Assets.Core.Model.Network.HttpServer.HttpCmdStrategy
{
    internal abstract class HttpCmdStrategy<TRequest, TResponse>
        where TRequest : HttpRequest
        where TResponse : HttpResponse, new()
    {
        private const int DefaultTimeout = 30000; // 30 sec
        protected const int BufferSize = 4096;

        /// <summary>
        /// Because this static field sits in a generic class, there is one logger for each closed
        /// TRequest and TResponse pairing.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kept as an int so Interlocked can change it atomically. It holds CommandState values,
        /// and its default of 0 equals Constructed, so a new command starts in that state.
        /// </summary>
        protected int State;
        protected readonly OnHttpOk OnHttpOk;
        protected readonly OnHttpError OnHttpError;
        protected readonly OnHttpFinished OnHttpFinished;
        protected readonly OnHttpStarting OnHttpStarting;

        private TRequest _request;
        public IHttpFailover Failover;

        protected abstract void Start();
        public abstract void Abort();

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpCmdStrategy{TRequest,TResponse}"/> class.
        /// </summary>
        /// <param name="onHttpStarting">The on HTTP starting.</param>
        /// <param name="onHttpFinished">The on HTTP finished.</param>
        /// <param name="onHttpOk">The on HTTP ok.</param>
        /// <param name="onHttpError">The on HTTP error.</param>
        protected HttpCmdStrategy(OnHttpStarting onHttpStarting, OnHttpFinished onHttpFinished, OnHttpOk onHttpOk, OnHttpError onHttpError)
        {
            // The 30000 millisecond default applies unless SetFailover or a caller changes it.
            Timeout = DefaultTimeout;

            OnHttpOk = onHttpOk;
            OnHttpError = onHttpError;
            OnHttpStarting = onHttpStarting;
            OnHttpFinished = onHttpFinished;
        }

        public TRequest Request
        {
            get { return _request; }
            set
            {
                // Write-once: any second assignment throws, even with the same request, while
                // assigning null leaves the slot open.
                if (_request != null)
                    throw new InvalidOperationException("The request is already set");
                _request = value;
            }
        }

        public TResponse Response { get; set; }

        public List<CommandAction> Actions { get; set; }

        public bool UseHttpCache { get; set; }

        public int Timeout { get; set; }

      
        /// <summary>
        /// Indicates whether request executing now
        /// </summary>
        public bool RequestExecuting
        {
            get { return State == (int)CommandState.Executing; }
        }

        /// <summary>
        /// Indicates whether request was explicitly aborted
        /// </summary>
        public bool ExplicitlyAborted
        {
            get { return State == (int)CommandState.ExplicitlyAborted; }
        }

        /// <summary>
        /// Indicates whether request was explicitly aborted with retry
        /// </summary>
        public bool ExplicitlyAbortedWithRetry
        {
            get { return State == (int)CommandState.ExplicitlyAbortedWithRetry; }
        }
        

        public void SetFailover(IHttpFailover failover)
        {
            // Allowed only in the Constructed state; the numeric comparison relies on Constructed
            // being the lowest CommandState value.
            if (State > (int)CommandState.Constructed)
                throw new InvalidOperationException("Cannot set failower because execution is in progress");

            Failover = failover;
            // The first configured timeout replaces the current one only when more than one retry
            // is allowed; with one retry or none, the existing Timeout is kept. The failover must
            // not be null, because Retries is read from it.
            if (Failover.Retries > 1)
                Timeout = Failover.Timeouts[0];
        }

        public void Execute()
        {
            if (_request == null)
                throw new InvalidOperationException("Request must be set before command execution (e.g. use InitRequest() method)");

            // CompareExchange lets exactly one caller move from Constructed to Executing. A
            // repeated, concurrent or post-abort call sees another state and throws, and Start
            // runs only for the caller that succeeded.
            if (Interlocked.CompareExchange(ref State, (int)CommandState.Executing, (int)CommandState.Constructed) != (int)CommandState.Constructed)
                throw new InvalidOperationException("Cannot execute because execution is in progress");

            Start();
        }


        /// <summary>
        /// Disposal errors become RequestCanceled and zlib or JSON errors become ReceiveFailure,
        /// both of which IsWarnException treats as warnings. Any other exception is returned
        /// unchanged.
        /// </summary>
        protected Exception WrappException(Exception e)
        {
            if (e is ObjectDisposedException)
                return new WebException("Aborted by timeout: " + e.Message, e, WebExceptionStatus.RequestCanceled,
                                        null);

            if (e is ZlibException)
            {
                return new WebException("Response data readed not fully: " + e.Message, e, WebExceptionStatus.ReceiveFailure, null);
            }

            if (e is JsonException)
            {
                return new WebException("Response data readed not fully: " + e.Message, e, WebExceptionStatus.ReceiveFailure, null);
            }
            return e;

        }


        /// <summary>
        /// Determines whether the exception is a client logic error or a transient network failure
        /// (connection problems, cancellation, HTTP 500, 503 or 408) that is only logged as a warning.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected bool IsWarnException(Exception e)
        {
            if (e is ClientLogicException) return true;

            var webException = e as WebException;

            if(webException != null)
            {
                switch (webException.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.RequestCanceled:
                    case WebExceptionStatus.ConnectionClosed:
                        return true;

                    // A protocol error counts as a warning only for 500, 503 or 408 responses.
                    // Other codes, a response that is not an HttpWebResponse, and statuses not
                    // listed, such as Timeout, fall through to false.
                    case WebExceptionStatus.ProtocolError:
                        var resp = webException.Response as HttpWebResponse;
                        if(resp != null)
                        {
                            switch (resp.StatusCode)
                            {
                                case HttpStatusCode.InternalServerError:
                                case HttpStatusCode.ServiceUnavailable:
                                case HttpStatusCode.RequestTimeout:
                                    return true;
                            }
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Order matters: SetFailover compares State numerically, and the default int value must
        /// map to Constructed.
        /// </summary>
        private enum CommandState
        {
            Constructed,
            Executing,
            ExplicitlyAborted,
            ExplicitlyAbortedWithRetry
        }
    }
}
