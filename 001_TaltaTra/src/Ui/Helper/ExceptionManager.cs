namespace TaltaTra.Ui.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;

    using TaltaTra.Logic;
    using TaltaTra.Logic.Service;
    using TaltaTra.Platform;
    using TaltaTra.Resources;
    using TaltaTra.Ui.Navigation;

    using Newtonsoft.Json;

    using Xamarin.Forms;

    /// <summary>
    ///     Class ExceptionManager.
    /// </summary>
    internal static class ExceptionManager
    {
        /// <summary>
        ///     The maximum call retries
        /// </summary>
        private const int MaxCallRetries = 2;

        /// <summary>
        ///     The retry codes
        /// </summary>
        private static List<HttpStatusCode> retryCodes = new List<HttpStatusCode> { HttpStatusCode.RequestTimeout, HttpStatusCode.BadGateway, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout };

        /// <summary>
        ///     Manages the call result.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="feedback">The feedback.</param>
        /// <param name="apiCaller">The API caller.</param>
        /// <param name="call">The call.</param>
        /// <param name="result">The result.</param>
        /// <param name="raisedException">The raised exception.</param>
        /// <exception cref="System.ArgumentNullException">feedback</exception>
        internal static void ManageCallResult(
            Page parent, 
            IApiCallerDone feedback, 
            ApiCallerQueueManager apiCaller, 
            CallerWaiting call, 
            object result, 
            Exception raisedException)
        {
            // Without a parent the call ends silently, and feedback receives no callback at all.
            if (parent == null)
            {
                return;
            }

            if (feedback == null)
            {
                throw new ArgumentNullException("feedback");
            }

            // A raised exception takes precedence over any result. It is logged before the retry
            // or alert handling.
            if (raisedException != null)
            {
                Logger.LogError(raisedException);
                ManageCallExceptions(parent, feedback, apiCaller, call, result, raisedException);

                return;
            }

            // A true return ends processing before success is recorded with the queue manager.
            if (ManageCallGeneral(parent, feedback, call, result))
            {
                return;
            }

            // Success is recorded even if ManageCallUnManagedError then reports an error.
            if (apiCaller != null)
            {
                apiCaller.LastCallSuccess();
            }

            // CallResultOk is sent only when no unmanaged error was found.
            if (!ManageCallUnManagedError(parent, feedback, call, result))
            {
                feedback.CallResultOk(call, result);
            }
        }

        /// <summary>
        ///     Manages the call exceptions.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="feedback">The feedback.</param>
        /// <param name="apiCaller">The API caller.</param>
        /// <param name="call">The call.</param>
        /// <param name="result">The result.</param>
        /// <param name="raisedException">The raised exception.</param>
        private static void ManageCallExceptions(
            Page parent, 
            IApiCallerDone feedback, 
            ApiCallerQueueManager apiCaller, 
            CallerWaiting call, 
            object result, 
            Exception raisedException)
        {
            // Only network-type failures with a queue manager are retried. Every other exception
            // goes to the general error alert.
            if (apiCaller != null && IsNetworkException(raisedException))
            {
                // With MaxCallRetries at 2, automatic retries happen while RetryCount is 0 or 1.
                // After that the user chooses between Retry and Web.
                if (apiCaller.RetryCount < MaxCallRetries)
                {
                    apiCaller.Retry(call);
                }
                else
                {
                    // With no navigation page an alert cannot be shown, so the call is reported
                    // invalid at once.
                    if (NavigationState.NavigationPage != null)
                    {
                        UiHelper.BeginInvokeOnMainThreadSafe(
                            async () =>
                            await PlatformHelper.DisplayAlert(
                                NavigationState.NavigationPage, 
                                GlobalResources.NetworkError, 
                                GlobalResources.NetworkErrorRetry, 
                                GlobalResources.Retry, 
                                GlobalResources.Web, 
                                () =>
                                    {
                                        // The count is reset so the retry the user chose starts
                                        // with a fresh set of automatic retries.
                                        apiCaller.RetryReset();
                                        apiCaller.Retry(call);
                                    }, 
                                () =>
                                    {
                                        // The Web choice opens the alternative page, queues the
                                        // call again and reports an invalid result, in that order.
                                        Device.OpenUri(feedback.AlternativeWebpage(call));
                                        apiCaller.RetryReset();
                                        apiCaller.Retry(call);
                                        feedback.CallInvalidResult(call, result);
                                    }));
                    }
                    else
                    {
                        feedback.CallInvalidResult(call, result);
                    }
                }
            }
            else
            {
                // The alert text is the exception message followed directly by its type name. Both
                // buttons end with CallInvalidResult.
                UiHelper.BeginInvokeOnMainThreadSafe(
                    async () =>
                    await PlatformHelper.DisplayAlert(
                        NavigationState.NavigationPage, 
                        GlobalResources.GeneralError, 
                        raisedException.Message + raisedException.GetType(), 
                        GlobalResources.Return, 
                        GlobalResources.Web, 
                        () =>
                            {
                                feedback.CallInvalidResult(call, result);
                            }, 
                        () =>
                            {
                                Device.OpenUri(feedback.AlternativeWebpage(call));
                                feedback.CallInvalidResult(call, result);
                            }));
            }
        }

        /// <summary>
        ///     Manages the call general.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="feedback">The feedback.</param>
        /// <param name="call">The call.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private static bool ManageCallGeneral(Page parent, IApiCallerDone feedback, CallerWaiting call, object result)
        {
            return false;
        }

        /// <summary>
        ///     Manages the call un managed error.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="feedback">The feedback.</param>
        /// <param name="call">The call.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private static bool ManageCallUnManagedError(Page parent, IApiCallerDone feedback, CallerWaiting call, object result)
        {
            return false;
        }

        /// <summary>
        ///     Determines whether [is network exception] [the specified raised exception].
        /// </summary>
        /// <param name="raisedException">The raised exception.</param>
        /// <returns><c>true</c> if [is network exception] [the specified raised exception]; otherwise, <c>false</c>.</returns>
        private static bool IsNetworkException(Exception raisedException)
        {
            // Only one level of InnerException is searched for a WebException. The timeout and
            // cancellation checks below look only at the outer exception.
            var wex = raisedException as WebException;
            if (wex == null && raisedException.InnerException != null)
            {
                wex = raisedException.InnerException as WebException;
            }

            if (raisedException is TimeoutException)
            {
                return true;
            }

            if (raisedException is OperationCanceledException)
            {
                return true;
            }

            if (raisedException is TaskCanceledException)
            {
                return true;
            }

            // ModernHttpClient command execution error
            if (raisedException is JsonReaderException)
            {
                return true;
            }

            // ModernHttpClient command execution error
            if (raisedException.GetType().ToString().ToUpperInvariant().Contains("JAVA.NET"))
            {
                return true;
            }

            // ModernHttpClient command execution error
            if (raisedException.GetType().ToString().ToUpperInvariant().Contains("JAVA.IO"))
            {
                return true;
            }

            // A WebException with an HTTP response counts only if its status code is in
            // retryCodes. One with no response always counts as a network failure.
            if (wex != null && wex.Status != WebExceptionStatus.Success)
            {
                var response = wex.Response as HttpWebResponse;

                if (response != null)
                {
                    if (retryCodes.Contains(response.StatusCode))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Determines whether [is file not found exception] [the specified raised exception].
        /// </summary>
        /// <param name="raisedException">The raised exception.</param>
        /// <returns><c>true</c> if [is file not found exception] [the specified raised exception]; otherwise, <c>false</c>.</returns>
        private static bool IsFileNotFoundException(Exception raisedException)
        {
            // True only for a WebException that has an HTTP response with status 400 or 404.
            // InnerException is not examined.
            var wex = raisedException as WebException;

            // Erro de "Network access is not allowed" é de response HttpWebResponse nula
            if (wex != null && wex.Status != WebExceptionStatus.Success)
            {
                var response = wex.Response as HttpWebResponse;

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.BadRequest
                        || response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
