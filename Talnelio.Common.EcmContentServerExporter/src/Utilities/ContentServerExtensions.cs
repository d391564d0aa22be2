/*
 * Extension methods for RestSharp requests: they set parameters in place and retry GET calls after
 * renewing the authentication ticket. GetWithTokenRetry turns a 401 response into an exception. On
 * a retryable failure it marks the TokenHelper ticket Expired, reads AuthenticatedToken to get a
 * renewed ticket, writes it into the OTCSTICKET header with AddOrUpdateParameter, and calls itself
 * with one retry fewer.
 */
namespace Talnelio.Common.EcmContentServerExporter.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using RestSharp;
    using Talnelio.Common.Logging;

    public static class ContentServerExtensions
    {
        /// <summary>
        /// Static and shared by every call and thread; it takes the retry value of the first
        /// failing call, is never reset, and only feeds the logged retry count.
        /// </summary>
        private static int _totalRetry;
        public static RestRequest AddOrUpdateParameter(this RestRequest request, string parameterName, int parameterValue)
        {
            // Matches the first parameter whose name is equal by case-sensitive comparison; an
            // existing parameter keeps its type and only its value changes.
            var existingParameter =
                request.Parameters.FirstOrDefault(
                    x => x.Name == parameterName);
            if (existingParameter != null)
            {
                existingParameter.Value = parameterValue;
                return request;
            }

            request.AddParameter(parameterName, parameterValue);
            return request;
        }

        public static IRestRequest AddOrUpdateParameter(this IRestRequest request, string parameterName, string parameterValue, ParameterType parameterType)
        {
            var existingParameter =
                request.Parameters.FirstOrDefault(
                    x => x.Name == parameterName);
            if (existingParameter != null)
            {
                existingParameter.Value = parameterValue;
                return request;
            }

            request.AddParameter(parameterName, parameterValue, parameterType);
            return request;
        }

        /// <summary>
        /// Each call with retry above zero sends one GET. With the default of 10, calls run with 10
        /// down to 1, and the call that receives 0 throws before sending anything, so there are at
        /// most 10 GETs.
        /// </summary>
        public static IRestResponse GetWithTokenRetry(this IRestClient client, IRestRequest request, TokenHelper tokenHelper, int retry = 10)
        {
            if (retry <= 0)
            {
                throw new Exception("Max retry count exceeded.");
            }
            try
            {
                var watch = Stopwatch.StartNew();
                var response = client.Get(request);
                watch.Stop();
                Log.DebugWrite($"'{request.Resource}' completed in {watch.ElapsedMilliseconds} ms.");
                // Once renewal has failed, a 401 goes back to the caller as an ordinary response
                // instead of being retried.
                if (response.StatusCode == HttpStatusCode.Unauthorized && tokenHelper.TokenStatus != TokenStatusStates.RenewFailed)
                {

                    throw new UnauthorizedAccessException(response.StatusDescription + " (401) ExceptionOccurred.");

                }
                return response;
            }
            catch (Exception ex)
            {
                if (_totalRetry <= 0)
                {
                    _totalRetry = retry;
                }

                if (ExporterUtilities.CanRetry(ex.Message) && tokenHelper.TokenStatus != TokenStatusStates.RenewFailed)
                {
                    retry--;

                    if (retry <= 0)
                    {
                        Log.WriteLine(LogLevel.Info, $"ContentServerExtensions.GetWithTokenRetry: Thread-'{Thread.CurrentThread.ManagedThreadId}' : Retrying: '{request.Resource}' with TokenRenew. retryCount: '{_totalRetry}'", ex);
                    }
                    else
                    {
                        // Logs the attempt number; for example, 10 - 9 = 1 on the first retry when
                        // _totalRetry is 10.
                        Log.WriteLine(LogLevel.Info, $"ContentServerExtensions.GetWithTokenRetry: Thread-'{Thread.CurrentThread.ManagedThreadId}' : Retrying: '{request.Resource}' with TokenRenew. retryCount: '{_totalRetry - retry}'");
                    }

                    // Marking the ticket Expired makes the next AuthenticatedToken read renew it;
                    // if a renewal is already running, the mark is ignored and the read waits for
                    // that renewal.
                    tokenHelper.TokenStatus = TokenStatusStates.Expired;
                    request.AddOrUpdateParameter("OTCSTICKET", tokenHelper.AuthenticatedToken, ParameterType.HttpHeader);
                    return client.GetWithTokenRetry(request, tokenHelper, retry);
                }

                throw;
            }
        }
    }
}
