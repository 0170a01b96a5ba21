/*
 * Base class for JSON web services that use callbacks. GetAsync, DeleteAsync, PostAsync and
 * PutAsync each build a request against BaseUrl and wrap it in a RequestState whose timer aborts
 * the request after DefaultTimeout. POST and PUT first write the body through Send and then
 * continue into GetResponse. GetResponse decodes the response with HandleResponse and passes it to
 * the caller's callback. An error body is turned into a ServiceAccessException by
 * HandleRequestError, and any other failure is passed on as the original exception. Subclasses can
 * override the base URL, the request builder, response parsing and error parsing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public abstract class BaseService
    {
        private readonly IConfiguration configuration;
        private readonly ISerializationManager manager;

        protected BaseService(ISerializationManager manager, IConfiguration configuration)
        {
            this.manager = manager;
            this.configuration = configuration;
        }

        /// <summary>
        /// Pairs a request with a single-shot timeout timer. The completed counter decides whether
        /// the normal finish or the timeout wins the race.
        /// </summary>
        private class RequestState
        {
            private readonly WebRequest request;
            private int completed;

            private Timer timer;

            public RequestState(WebRequest webRequest)
            {
                request = webRequest;
            }

            public WebRequest Request
            {
                get { return request; }
            }

            public void Completed()
            {
                // Only the first caller of Completed or TimedOut sees the value 1. Later calls do
                // nothing, so the timer is cancelled and disposed at most once.
                if (Interlocked.Increment(ref completed) == 1)
                {
                    CancelTimer();
                }
            }

            /// <summary>
            /// This must run before Completed or TimedOut can be called, because CancelTimer
            /// dereferences timer. Every public send method calls it right after constructing the
            /// state.
            /// </summary>
            public void StartTimer(TimeSpan timeOut)
            {
                // An infinite period makes the timer fire once.
                timer = new Timer(TimedOut, this, (int)timeOut.TotalMilliseconds, Timeout.Infinite);
            }

            /// <summary>
            /// If the timeout wins, Abort makes the pending EndGetResponse throw a WebException,
            /// and that error reaches the caller through GetResponse's generic error path.
            /// </summary>
            private void TimedOut(object state)
            {
                if (Interlocked.Increment(ref completed) == 1)
                {
                    if (request != null)
                    {
                        request.Abort();
                    }
                    CancelTimer();
                }
            }

            private void CancelTimer()
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                timer.Dispose();
            }
        }

        protected virtual string BaseUrl
        {
            get
            {
                return this.Configuration.BaseServiceUrl;
            }
        }

        protected IConfiguration Configuration
        {
            get { return this.configuration; }
        }

        /// <summary>
        /// Decompresses only when Content-Encoding is exactly "gzip", matching the Accept-Encoding
        /// that CreateBaseRequestBuilder sends. Any other value returns the raw stream. On any
        /// exception it logs and returns null.
        /// </summary>
        public static Stream GetResponseStream(HttpWebResponse response)
        {
            try
            {
                Stream responseStream = response.GetResponseStream();

                var contentEncoding = response.Headers["Content-Encoding"];
                if (contentEncoding == "gzip")
                {
                    return new GZipStream(responseStream, CompressionMode.Decompress);
                }

                return responseStream;
            }
            catch (Exception ex)
            {
                Shell.LoggingService.Error("Proccess response error", ex);
                return null;
            }
        }

        /// <summary>
        /// DeleteAsync and GetAsync follow the same order: build the request, start the timeout,
        /// then begin the response. The callback receives either a result or an exception.
        /// </summary>
        protected void DeleteAsync<T>(string url, Action<T, Exception> callback) where T: class
        {
            HttpWebRequest request = CreateWebDeleteRequest(url);
            var requestState = new RequestState(request);
            requestState.StartTimer(Configuration.DefaultTimeout);
            GetResponse(requestState, callback);
        }

        protected void GetAsync<T>(string url, Action<T, Exception> callback) where T : class
        {
            HttpWebRequest request = CreateWebGetRequest(url);
            var requestState = new RequestState(request);
            requestState.StartTimer(Configuration.DefaultTimeout);
            GetResponse(requestState, callback);
        }

        protected virtual HttpWebRequest CreateBaseRequestBuilder(string url)
        {
            // Placeholder {1} comes first, so the result is BaseUrl followed by url, with no
            // separator added.
            Uri uri = new Uri(string.Format("{1}{0}", url, this.BaseUrl));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            request.Accept = "application/json";
            request.Headers["Accept-Charset"] = "UTF-8";
            request.Headers["Accept-Encoding"] = "gzip";

            // Asks the server for content changed within the last five minutes, measured from the
            // moment the request is built.
            request.IfModifiedSince = DateTime.UtcNow - TimeSpan.FromMinutes(5);

            return request;
        }

        /// <summary>
        /// Expects a JSON body with a "responseStatus" object that holds "errorCode" and "message".
        /// A body that is not JSON, or that lacks this object, throws here, and GetResponse catches
        /// it and falls back to reporting the original exception.
        /// </summary>
        protected virtual ServiceAccessException HandleRequestError(StreamReader errorStream, Exception exception)
        {
            var response = JObject.Parse(errorStream.ReadToEnd());

            var statusObject = response["responseStatus"];

            var responseStatus = new ResponseStatus
            {
                ErrorCode = statusObject.Value<string>("errorCode"),
                ErrorMessage = statusObject.Value<string>("message")
            };

            return new ServiceAccessException(responseStatus.ErrorMessage, responseStatus, exception);
        }

        protected virtual T HandleResponse<T>(WebHeaderCollection headers, StreamReader reader)
            where T : class
        {
            return manager.Deserialize<T>(reader);
        }

        /// <summary>
        /// PostAsync and PutAsync share CreateWebPostRequest, which sets a JSON content type, and
        /// differ only in the HTTP method.
        /// </summary>
        protected void PostAsync<T>(string url, string requestBody, Action<T, Exception> callback) where T : class
        {
            WebRequest request = CreateWebPostRequest(url, "POST");
            var requestState = new RequestState(request);
            requestState.StartTimer(Configuration.DefaultTimeout);
            Send(requestState, requestBody, callback);
        }

        protected void PutAsync<T>(string url, string requestBody, Action<T, Exception> callback) where T : class
        {
            WebRequest request = CreateWebPostRequest(url, "PUT");
            var requestState = new RequestState(request);
            requestState.StartTimer(Configuration.DefaultTimeout);
            Send(requestState, requestBody, callback);
        }

        /// <summary>
        /// Errors raised while disposing are logged and swallowed, so cleanup in a finally block
        /// cannot replace the exception being handled.
        /// </summary>
        private static void DisposeStream(Stream stream)
        {
            try
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            catch (Exception ex)
            {
                Shell.LoggingService.Error("Unable to dispose underlying  stream", ex);
            }
        }

        private HttpWebRequest CreateWebDeleteRequest(string url)
        {
            HttpWebRequest request = CreateBaseRequestBuilder(url);
            request.Method = "DELETE";
            return request;
        }

        private HttpWebRequest CreateWebGetRequest(string url)
        {
            HttpWebRequest request = CreateBaseRequestBuilder(url);
            request.Method = "GET";
            return request;
        }

        private WebRequest CreateWebPostRequest(string url, string method)
        {
            HttpWebRequest request = CreateBaseRequestBuilder(url);
            request.Method = method;
            request.ContentType = "application/json";
            return request;
        }

        /// <summary>
        /// The callback invokes the handler in one of three ways: with the deserialized result,
        /// with a ServiceAccessException parsed from an error body, or with the original exception.
        /// The handler runs through BeginInvoke, so it does not run on the response thread.
        /// </summary>
        private void GetResponse<T>(RequestState requestState, Action<T, Exception> handler) where T : class
        {
            AsyncCallback respCallback = (asynchronousResult) =>
                {
                    Stream responseStream = null;
                    try
                    {
                        var response = (HttpWebResponse)requestState.Request.EndGetResponse(asynchronousResult);
                        responseStream = GetResponseStream(response);

                        T info;

                        using (var reader = new StreamReader(responseStream))
                        {
                            // The reader now owns the stream. Clearing the local stops the finally
                            // block from disposing it a second time.
                            responseStream = null;
                            info = this.HandleResponse<T>(response.Headers, reader);
                        }

                        // Marks completion before notifying, so a late timer cannot abort a
                        // request that has already been handled.
                        requestState.Completed();
                        handler.BeginInvoke(info, null, null, null);
                    }
                    catch (Exception ex)
                    {
                        Stream errorStream = null;
                        try
                        {
                            var webException = ex as WebException;
                            if (webException != null)
                            {
                                var errorResponse = webException.Response as HttpWebResponse;
                                if (errorResponse != null)
                                {
                                    errorStream = GetResponseStream(errorResponse);
                                    ServiceAccessException serviceAccessException;

                                    using (var reader = new StreamReader(errorStream))
                                    {
                                        // As above, the reader takes ownership of the error
                                        // stream.
                                        errorStream = null;
                                        serviceAccessException = HandleRequestError(reader, ex);
                                    }

                                    requestState.Completed();
                                    handler.BeginInvoke(default(T), serviceAccessException, null, null);
                                    return;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Shell.LoggingService.Error("Couldn't deserealize error response", e);
                        }
                        finally
                        {
                            DisposeStream(errorStream);
                            DisposeStream(responseStream);
                        }

                        // Reached when there is no WebException response or when parsing the error
                        // body failed. This path does not call Completed.
                        Shell.LoggingService.Error("Couldn't process request", ex);
                        handler.BeginInvoke(default(T), ex, null, null);
                    }
                };

            requestState.Request.BeginGetResponse(respCallback, requestState.Request);
        }

        /// <summary>
        /// Writes the body as UTF-8 once the request stream is available, then chains into
        /// GetResponse with the same RequestState, so one timer covers both the upload and the
        /// response.
        /// </summary>
        private void Send<T>(RequestState requestState, string requestBody, Action<T, Exception> handler)
            where T : class
        {
            AsyncCallback requestCallback = (asynchronousResult) =>
                {
                    try
                    {
                        using (Stream postStream = requestState.Request.EndGetRequestStream(asynchronousResult))
                        {
                            byte[] byteArray = Encoding.UTF8.GetBytes(requestBody);
                            postStream.Write(byteArray, 0, byteArray.Length);
                        }

                        GetResponse(requestState, handler);
                    }
                    catch (Exception e)
                    {
                        // Unlike GetResponse, this calls the handler synchronously on the callback
                        // thread. A null body also ends up here as the exception from GetBytes.
                        handler.Invoke(default(T), e);
                    }
                };

            requestState.Request.BeginGetRequestStream(requestCallback, requestState.Request);
        }
    }
}
