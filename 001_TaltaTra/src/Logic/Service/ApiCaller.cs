/*
 * Runs one service call described by a CallerWaiting over HTTP. Download sends a GET and parses
 * the JSON response stream; Upload POSTs a JSON body built from the same kind, language and
 * parameters and parses the string reply. Both run as fire-and-forget async methods that catch any
 * exception and pass the parsed result or the exception to TaskDone on a listener. The listener is
 * held through a weak reference, so one that has been garbage collected gets no report.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace TaltaTra.Logic.Service
{
    class ApiCaller
    {
        /// <summary>
        /// Applied to each HttpClient; when it expires the call throws, and the exception is
        /// reported through TaskDone like any other failure.
        /// </summary>
        private const int CallTimeoutInSeconds = 20;

        private CallerWaiting call;
        /// <summary>
        /// Weak so a pending call does not keep the listening object alive.
        /// </summary>
        private WeakReference<IApiCallerDone> apiCallerDone;

        internal ApiCaller (IApiCallerDone taskDone, CallerWaiting call)
        {
            apiCallerDone = new WeakReference<IApiCallerDone>(taskDone);
            this.call = call;
        }

        internal void Download()
        {
            CallDownload();
        }

        internal void Upload()
        {
            CallUpload();
        }

        /// <summary>
        /// Being async void, Download returns before the request completes and no exception can
        /// reach its caller, so every failure is caught and forwarded instead.
        /// </summary>
        private async void CallDownload()
        {
            Exception raisedException = null;
            object downloaded = null;
            HttpWebRequest request = null;

            try
            {
                var url = ExternalApi.BuildCallUrl(call.CallKind, call.Language, call.Parameters);
                Logger.LogDebug("Call [" + call.Id + "] " + call.CallKind + " " + url);
                var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                httpClient.Timeout = new TimeSpan(0,0,CallTimeoutInSeconds);
                // The stream is disposed only after the parse has been awaited, so the parser
                // reads the whole response before it closes.
                using (var responseStream = await (httpClient.GetStreamAsync(url)))
                {
                    downloaded = await DownloadParser.ParseJson(call, responseStream);
                }
            }
            catch (Exception except)
            {
                raisedException = except;
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }
            }

            // analyze return
            IApiCallerDone apiCaller;
            // If the listener was collected, TryGetTarget yields null and the result or exception
            // is dropped.
            apiCallerDone.TryGetTarget(out apiCaller);
            if (apiCaller != null)
                apiCaller.TaskDone(call, downloaded, raisedException);
        }

        private async void CallUpload()
        {
            Exception raisedException = null;
            object downloaded = null;
            HttpWebRequest request = null;

            try
            {
                var url = ExternalApi.BuildCallUrl(call.CallKind, call.Language, call.Parameters);
                Logger.LogDebug("Call [" + call.Id + "] " + call.CallKind + " " + url);
                var data = ExternalApi.BuildPostBody(call.CallKind, call.Language, call.Parameters);
                HttpContent postContent = new StringContent(data, Encoding.UTF8, "application/json");
                Logger.LogDebug("POST [" + data.Length + " chars]");

                var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                httpClient.Timeout = new TimeSpan(0, 0, CallTimeoutInSeconds);

                // The POST
                using (var responseMessage = await httpClient.PostAsync(url, postContent))
                {
                    // Throws for any non-success status, so an error reply reaches TaskDone as an
                    // exception with a null result.
                    responseMessage.EnsureSuccessStatusCode();
                    var responseContent = await responseMessage.Content.ReadAsStringAsync();
                    downloaded = DownloadParser.ParseJson(call, responseContent);
                }
            }
            catch (Exception except)
            {
                raisedException = except;
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }
            }
            // Same reporting path as the download: a collected listener means no callback.
            IApiCallerDone apiCaller;
            apiCallerDone.TryGetTarget(out apiCaller);
            if (apiCaller != null)
                apiCaller.TaskDone(call, downloaded, raisedException);
        }
    }
}
