/*
 * Runs one HTTP command through WebHelper and the coroutine pool in place of HttpWebRequest. Start
 * builds the request and either serves the command cache or queues SendRequest, and all success
 * callbacks run as coroutine pool work items. The byte result is unzipped when it starts with a
 * gzip header, then set on the response one coroutine step before OnHttpOk and OnHttpFinished.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Assets.Core.Dependencies.CoroutineThreading;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Web;
using Zlib;

namespace Assets.Core.Model.Network.HttpServer.HttpCmdStrategy.Strategy
{
    internal class WWWHttpCmdStrategy<TRequest, TResponse> : HttpCmdStrategy<TRequest, TResponse>
        where TRequest : HttpRequest
        where TResponse : HttpResponse, new()
    {
        public WWWHttpCmdStrategy(
            OnHttpStarting onHttpStarting,
            OnHttpFinished onHttpFinished,
            OnHttpOk onHttpOk,
            OnHttpError onHttpError)
            : base(onHttpStarting, onHttpFinished, onHttpOk, onHttpError)
        {
        }

        public override void Abort()
        {
        }

        protected override void Start()
        {
            Interlocked.Increment(ref HttpCmdStats.RequestTotal);
            try
            {
                Response = new TResponse();
                Request.BuildRequest();
                var isReadFromCache = OnHttpStarting();
                if (isReadFromCache)
                {
                    // A cache hit still goes through the pool, so callbacks never run inside Start
                    // itself.
                    CoroutinePool.EnqueueUserWorkItem(() =>
                    {
                        OnHttpOk(true);
                        OnHttpFinished();
                    });
                    return;
                }

                CoroutinePool.EnqueueUserWorkItem(SendRequest);
            }
            catch (Exception e)
            {
                // Errors raised while starting go to OnHttpError directly, and OnHttpFinished is
                // not called on this path.
                OnHttpError(e);
            }
        }

        private void SendRequest()
        {
            // WebHelper calls EndGetRequest with the body bytes on success, or the error wrapper
            // on failure.
            WebHelper.SendRequest(Request.Url, Request.HttpBody, Request.HttpHeaders, EndGetRequest, OnHttpError_noExeption);
        }

        private void EndGetRequest(byte[] response)
        {
            // Decompression happens before the pool work item is queued; only the response update
            // and callbacks run as a coroutine.
            MemoryStream data = IsGZip(response) ? Unzip(response) : new MemoryStream(response);
            CoroutinePool.EnqueueUserWorkItem(() => EndGetRequest(data));
        }

        /// <summary>
        /// The yield splits setting the response and the callbacks into two coroutine steps.
        /// </summary>
        private IEnumerable EndGetRequest(MemoryStream data)
        {
            Response.InitHttpOnOk(data);
            yield return null;
            OnHttpOk(false);
            OnHttpFinished();
        }

        private void OnHttpError_noExeption(Exception requestException)
        {
            try
            {
                OnHttpError(requestException);
            }
            catch (Exception e)
            {
                var r = Request;
                Log.Error(string.Format("{0}: OnHttpError() exception", r?.Tag), e);
            }
        }

        private bool IsGZip(byte[] bytes)
        {
            // Checks the gzip header: magic bytes 31 and 139 followed by 8, the deflate method;
            // shorter inputs count as not gzip.
            if (bytes.Length >= 3 && (bytes[0] == 31) && (bytes[1] == 139) && (bytes[2] == 8))
                return true;
            return false;
        }

        private static void CopyTo(Stream src, Stream dest)
        {
            int bytesRead;
            var buffer = new byte[BufferSize];
            while ((bytesRead = src.Read(buffer, 0, BufferSize)) != 0)
                dest.Write(buffer, 0, bytesRead);
        }

        private MemoryStream Unzip(byte[] bytes)
        {
            var memFinalStream = new MemoryStream();
            using (var input = new MemoryStream(bytes))
            {
                using (var stream = new GZipStream(input, CompressionMode.Decompress))
                {
                    CopyTo(stream, memFinalStream);
                    return memFinalStream;
                }
            }
        }
    }
}
