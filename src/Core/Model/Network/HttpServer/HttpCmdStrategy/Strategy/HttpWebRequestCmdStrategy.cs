/*
 * Runs one HTTP command on top of HttpWebRequest, with a timeout timer and failover retries. Start
 * serves the command cache or queues BeginGetRequestStream on the thread pool, which serves the
 * HTTP cache or builds the request, uploads any body and waits for the response in EndGetResponse.
 * A timeout aborts the request and marks it for retry, and every failure goes through
 * HandleException, which either restarts BeginGetRequestStream or reports the error. Timeout,
 * abort and completion can run on different threads, so they agree on one outcome through
 * Interlocked changes to the base State field and to _timer.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Assets.Core.Dependencies.CommonTimer;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Errors.Handlers;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.HttpServer.Caching;
using Assets.Core.Model.Network.HttpServer.Utils;
using Zlib;
using ITimer = Assets.Core.Dependencies.CommonTimer.ITimer;

namespace Assets.Core.Model.Network.HttpServer.HttpCmdStrategy.Strategy
{
    internal class HttpWebRequestCmdStrategy<TRequest, TResponse> : HttpCmdStrategy<TRequest, TResponse>
        where TRequest : HttpRequest
        where TResponse : HttpResponse, new()
    {
        /// <summary>
        /// Values for the base State field, changed only through Interlocked.CompareExchange so
        /// that a timeout and an explicit abort cannot both win; RetryNeeded lets HandleException
        /// tell a timeout abort from a user abort.
        /// </summary>
        private const int Executing = 1;
        private const int Aborted = 2;
        private const int RetryNeeded = 3;

        private HttpWebRequest _httpWebRequest;
        /// <summary>
        /// Kept from the last OK response so HandleException can pass them to InitHttpOnError.
        /// </summary>
        private WebHeaderCollection _httpResponseHeaders;
        private Stopwatch _stopwatch;
        private ITimer _timer;
        /// <summary>
        /// Taken once from Failover on the first attempt and sent unchanged with every retry.
        /// </summary>
        private string _requestId;
        private int _retryNumber;
        /// <summary>
        /// Response body bytes read so far; HandleTimeout uses it to tell a timeout during reading,
        /// and it is reset for each retry.
        /// </summary>
        private long _bytesRead;

        public HttpWebRequestCmdStrategy(
            OnHttpStarting onHttpStarting,
            OnHttpFinished onHttpFinished,
            OnHttpOk onHttpOk,
            OnHttpError onHttpError)
            : base(onHttpStarting, onHttpFinished, onHttpOk, onHttpError)
        {
        }

        public override void Abort()
        {
            AbortRequest(false);
        }

        /// <summary>
        /// With trySendRetry true (timeout) the state becomes RetryNeeded, otherwise Aborted;
        /// nothing happens unless the state was Executing, so a second abort or an abort after
        /// completion is ignored. Aborting the HttpWebRequest makes the pending Begin/End call
        /// fail, which sends control to HandleException.
        /// </summary>
        private void AbortRequest(bool trySendRetry)
        {
            try
            {
                Actions.Add(CommandActionType.Abort);
                var newState = trySendRetry ? RetryNeeded : Aborted;
                if (Interlocked.CompareExchange(ref State, newState, Executing) != Executing)
                    return;

                var r = _httpWebRequest;
                if (r == null)
                    return;

                StopTimer();
                r.Abort();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: Abort() exception", Request?.Tag), e);
            }
        }

        protected override void Start()
        {
            // Counted before anything can fail, so RequestTotal includes requests served from a
            // cache.
            Interlocked.Increment(ref HttpCmdStats.RequestTotal);
            try
            {
                Actions.Add(CommandActionType.Start);
                _stopwatch = Stopwatch.StartNew();
                Response = new TResponse();
                // A true result means the command cache already filled the response, so callbacks
                // run at once on the caller's thread and no request is sent.
                var isReadFromCache = OnHttpStarting();
                if (isReadFromCache)
                {
                    Log.InfoFormat(
                        "{0}: OK ({1}, {2}ms) - on starting ({3})",
                        Request.Tag,
                        Request.HttpMethod,
                        _stopwatch.ElapsedMilliseconds,
                        Request.Url);
                    OnHttpOk(true);
                    OnHttpFinished_noexcept();
                    _stopwatch = null;
                    return;
                }

                // The request is built and sent on a pool thread, so Start returns without
                // blocking.
                ThreadPool.QueueUserWorkItem(BeginGetRequestStream);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void BeginGetRequestStream(object obj)
        {
            try
            {
                Actions.Add(CommandActionType.BeginGetRequestStream);
                // An HTTP cache hit counts only when the item was saved to file; otherwise the
                // request goes to the network.
                if (UseHttpCache)
                {
                    var url = Request.Url;
                    var item = HttpCache.Get(url);
                    if (item != null && item.SavedToFile)
                    {
                        item.Read(Response);
                        Log.InfoFormat(
                            "{0}: OK ({1}ms, {2}) - from HTTP cache ({3})",
                            Request.Tag,
                            Request.HttpMethod,
                            _stopwatch.ElapsedMilliseconds,
                            Request.Url);
                        OnHttpOk(false);
                        OnHttpFinished_noexcept();
                        _stopwatch = null;
                        return;
                    }
                }

                _httpWebRequest = Request.BuildWebRequest();
                _httpWebRequest.KeepAlive = true;
                _httpWebRequest.ContentType = "text/html";
                _httpWebRequest.Accept = "*/*";
                _httpWebRequest.Headers["Accept-Encoding"] = "gzip";
                // Failover headers: attempt 0 takes a new request id, and each retry sends its
                // number along with the same id, e.g. the second retry sends retry-number 2.
                if (Failover.Retries > 0)
                {
                    var retryNumber = _retryNumber;
                    if (retryNumber == 0)
                        _requestId = Failover.GetNextRequestId();
                    else
                        _httpWebRequest.Headers.Add("retry-number", retryNumber.ToString(CultureInfo.InvariantCulture));

                    _httpWebRequest.Headers.Add("request-id", _requestId);
                }

                var servicePoint = _httpWebRequest.ServicePoint;
                // This limit is set on the ServicePoint, which HttpWebRequest shares among
                // requests to the same host.
                servicePoint.ConnectionLimit = 10;

                // An abort that came in while the request was being built is raised as a canceled
                // WebException, so it follows the usual error path.
                if (ExplicitlyAborted)
                    throw new WebException("Expilicitly aborted", WebExceptionStatus.RequestCanceled);

                // The timer starts before the upload, so the single timeout covers upload, waiting
                // and reading the body.
                StartTimeoutTimer();
                // Without a body the request goes straight to the response; with one,
                // ContentLength must be set before the request stream is requested.
                if (Request.HttpBody == null)
                {
                    _httpWebRequest.BeginGetResponse(EndGetResponse, null);
                }
                else
                {
                    _httpWebRequest.ContentLength = Request.HttpBody.Length;
                    _httpWebRequest.BeginGetRequestStream(EndGetRequestStream, null);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void EndGetRequestStream(IAsyncResult r)
        {
            try
            {
                Actions.Add(CommandActionType.EndGetRequestStream);
                var body = Request.HttpBody;
                using (var requestStream = _httpWebRequest.EndGetRequestStream(r))
                    requestStream.Write(body, 0, body.Length);

                _httpWebRequest.BeginGetResponse(EndGetResponse, null);
                // Only requests with a body report a retry as sent here, after the body was
                // written.
                if (_retryNumber > 0)
                    Failover.OnRetrySent();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void EndGetResponse(IAsyncResult r)
        {
            Actions.Add(CommandActionType.EndGetResponse);
            try
            {
                HttpStatusCode statusCode;
                string contentEncoding = null;
                string contentType = null;
                string characterSet = null;
                long contentLength = -1;
                MemoryStream httpData = null;
                var streamEncoding = StreamEncodingType.NoEncoding;

                using (var httpResponse = (HttpWebResponse) _httpWebRequest.EndGetResponse(r))
                {
                    statusCode = httpResponse.StatusCode;
                    // Only a 200 response has its headers and body read; for other statuses
                    // httpData stays null.
                    if (statusCode == HttpStatusCode.OK)
                    {
                        contentEncoding = httpResponse.ContentEncoding;
                        contentType = httpResponse.ContentType;
                        characterSet = httpResponse.CharacterSet;
                        contentLength = httpResponse.ContentLength;
                        _httpResponseHeaders = httpResponse.Headers;
                        streamEncoding = StreamUtils.GetEncodingType(contentEncoding);
                        using (var stream = httpResponse.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                httpData = new MemoryStream();
                                var buffer = new byte[BufferSize];
                                while (true)
                                {
                                    // The whole body is buffered in memory; _bytesRead grows with
                                    // each chunk so a timeout can tell that reading had begun.
                                    var read = stream.Read(buffer, 0, BufferSize);
                                    if (read == 0)
                                        break;

                                    _bytesRead += read;
                                    httpData.Write(buffer, 0, read);
                                }
                            }
                        }

                        // ContentLength is the header value and is -1 when the server sent none,
                        // so this sum can go down.
                        Interlocked.Add(ref HttpCmdStats.ResponseLength, contentLength);
                    }

                    // The timer stops only after the body is fully read, so a slow download can
                    // still time out.
                    StopTimer();
                }

                if (httpData != null && streamEncoding == StreamEncodingType.GZip)
                {
                    // Writing left the position at the end, so it is rewound before the gzip
                    // stream reads from the start.
                    httpData.Position = 0;
                    using (var gzipStream = new GZipStream(httpData, CompressionMode.Decompress))
                    {
                        httpData = StreamUtils.ReadFromStream(gzipStream);
                    }
                }

                Response.InitHttpOnOk(statusCode, contentType, characterSet, httpData);
                if (UseHttpCache)
                {
                    var item = HttpCache.Get(Request.Url);
                    item.Write(Response);
                    Response.HttpCacheItem = item;
                }

                // Logs the transferred size against the decoded size, e.g. a 2048-byte gzip body
                // that expands to 10240 bytes shows 2KB and 10KB.
                Log.InfoFormat(
                    "{0}: OK ({1}) - {2}ms, {3:0.##}KB ({4:0.##}KB as {5}{6})",
                    Request.Tag,
                    Request.HttpMethod,
                    _stopwatch.ElapsedMilliseconds,
                    contentLength / 1024d,
                    Response.HttpData.Length / 1024d,
                    !string.IsNullOrEmpty(contentEncoding) ? contentEncoding + " + " : string.Empty,
                    contentType);
                OnHttpOk(false);
                OnHttpFinished_noexcept();
                // A retry that reached this point logs that the result was restored and reports it
                // to Failover.
                if (RequestExecuting && _retryNumber > 0)
                {
                    Log.WarnFormat("{0}: Result was restored from cache. RequestId: {1}", Request?.Tag, _requestId);
                    Failover.OnRequestResultRestored();
                }
                _stopwatch = null;
                _httpWebRequest = null;
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Reports a timeout to Failover only for the first attempt, so retries do not count again;
        /// the request is then aborted with retry requested.
        /// </summary>
        private void HandleTimeout()
        {
            Actions.Add(CommandActionType.HandleTimeout);
            var r = Request;
            var stopwatch = _stopwatch;
            var readingWasStarted = _bytesRead > 0;
            var retryNumber = _retryNumber;
            StopTimer();
            if (retryNumber == 0)
            {
                Failover.OnTimeout();
                if (readingWasStarted)
                    Failover.OnTimeoutOnRead();
            }

            Log.WarnFormat("{0}: TIMEOUT ({1}ms, {2})", r?.Tag, stopwatch?.ElapsedMilliseconds ?? -1, r?.HttpMethod);
            AbortRequest(true);
        }

        /// <summary>
        /// Either starts a retry and returns before any callback, or fills the error response and
        /// ends with the error and finished callbacks. These two run outside the try, so they still
        /// run when preparing the error throws.
        /// </summary>
        private void HandleException(Exception e)
        {
            Interlocked.Increment(ref HttpCmdStats.RequestFailed);
            try
            {
                Actions.Add(CommandActionType.Exception);
                e = WrappException(e);
                StopTimer();
                LogException(e);
                if (CanRetry(e))
                {
                    // Timeout sets RetryNeeded and is moved back to Executing here; a connection
                    // error without a timeout leaves Executing. Either goes on to retry, but an
                    // explicit Abort (Aborted) stops it.
                    var r = Interlocked.CompareExchange(ref State, Executing, RetryNeeded);
                    if (r != Aborted)
                    {
                        _retryNumber++;
                        _bytesRead = 0;
                        Response = new TResponse();
                        // Each retry takes its own timeout from Failover.Timeouts by retry number,
                        // e.g. the first retry uses Timeouts[1].
                        Timeout = Failover.Timeouts[_retryNumber];
                        Log.WarnFormat("{0}: RETRY EXECUTED {1}, ", Request == null ? "<none>" : Request.Tag, _retryNumber);
                        BeginGetRequestStream(null);
                        return;
                    }
                }

                var errorException = e as ClientLogicException;
                if (errorException != null && errorException.Code == ErrorCode.NoResponseInCache)
                    Failover.OnRequestResultNotFound();

                if (Response != null)
                    Response.InitHttpOnError(e, _httpResponseHeaders, _bytesRead);
            }
            catch (Exception ex)
            {
                var r = Request;
                Log.Error(string.Format("{0}: DOUBLE EXCEPTION", r?.Tag), ex);
            }

            OnHttpError_noexcept(e);
            OnHttpFinished_noexcept();
            _stopwatch = null;
            _httpWebRequest = null;
        }

        /// <summary>
        /// With Failover.Retries 2, attempts 0 and 1 may retry on a connection error, and attempt 2
        /// reports the error.
        /// </summary>
        private bool CanRetry(Exception e)
        {
            return Failover.Retries > _retryNumber && ConnectionErrorHandler.IsConnectionError(e);
        }

        private void LogException(Exception e)
        {
            // Explicit aborts are not logged as errors.
            if (ExplicitlyAborted)
                return;

            var logString = string.Format(
                "{0}: ERROR, {1} - {2}\n{3}ms",
                Request.Tag,
                Request.HttpMethod,
                e.Message,
                _stopwatch.ElapsedMilliseconds);

            if (IsWarnException(e))
                Log.Warn(logString, e);
            else
                Log.Error(logString, e);
        }

        /// <summary>
        /// Exceptions from the error callback are logged and kept here, so they cannot start
        /// HandleException again.
        /// </summary>
        private void OnHttpError_noexcept(Exception e)
        {
            try
            {
                OnHttpError(e);
            }
            catch (Exception ex)
            {
                var r = Request;
                Log.Error(string.Format("{0}: OnHttpError() exception", r?.Tag), ex);
            }
        }

        private void OnHttpFinished_noexcept()
        {
            try
            {
                OnHttpFinished();
            }
            catch (Exception ex)
            {
                var r = Request;
                Log.Error(string.Format("{0}: OnHttpFinished() exception", r?.Tag), ex);
            }
        }

        private void StartTimeoutTimer()
        {
            // Fires HandleTimeout once after Timeout, with Infinite as the last argument as for a
            // one-shot timer.
            _timer = CommonTimerCreator.Create(o => HandleTimeout(), null, Timeout, System.Threading.Timeout.Infinite);
        }

        private void StopTimer()
        {
            // Taking the timer out of the field atomically keeps two threads (timeout and completion)
            // from disposing the same timer twice.
            var timer = Interlocked.Exchange(ref _timer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
        }
    }
}
