/*
 * Supplies one authentication ticket that many threads share, and renews it when needed.
 * AuthenticatedToken returns the cached ticket while TokenStatus is Ok. Otherwise one thread holds
 * AuthenticatedTokenLock, sets the status to RenewInProgress, posts the stored credentials through
 * GetAuthenticatedToken and stores the ticket that comes back. Other callers meanwhile poll until
 * the renewal ends or wait on the lock. Callers such as GetWithTokenRetry set the status to
 * Expired through TokenStatus, which makes the next read renew the ticket. A failed renewal leaves
 * the status at RenewFailed and rethrows the error.
 */
namespace Talnelio.Common.EcmContentServerExporter
{
    using System;
    using System.Net;
    using System.Threading;
    using RestSharp;
    using Talnelio.Common.Logging;

    public class TokenHelper
    {
        private const string LogName = "TokenHelper";
        /// <summary>
        /// AuthenticatedTokenLock makes renewals run one at a time; TokenStatusUpdateLock guards
        /// only reads and writes of _tokenStatus, so status checks never wait behind a running
        /// renewal.
        /// </summary>
        private static readonly object AuthenticatedTokenLock = new object();
        private static readonly object TokenStatusUpdateLock = new object();
        /// <summary>
        /// Polling step, in milliseconds, used while waiting for another thread's renewal.
        /// </summary>
        private const int TokenRenewInProgressCheckIntervals = 40;
        private string _authenticatedToken;
        private TokenStatusStates _tokenStatus;
        private readonly string _connection;
        private readonly string _username;
        private readonly string _password;
        /// <summary>
        /// Milliseconds to sleep before replacing an existing ticket; it also sets how long waiting
        /// readers poll.
        /// </summary>
        private readonly int _waitBeforeTokenRenew;

        internal TokenHelper(string connection, string username, string password, int waitBeforeTokenRenew)
        {
            _connection = connection;
            _username = username;
            _password = password;
            _waitBeforeTokenRenew = waitBeforeTokenRenew;
        }

        internal TokenStatusStates TokenStatus
        {
            get
            {
                lock (TokenStatusUpdateLock)
                {
                    return _tokenStatus;
                }
            }
            set
            {
                lock (TokenStatusUpdateLock)
                {
                    // Writes are dropped while a renewal runs, so an Expired mark from another
                    // thread cannot interrupt it; for the same reason, the renewing code writes
                    // its final Ok or RenewFailed straight to _tokenStatus.
                    if (_tokenStatus == TokenStatusStates.RenewInProgress)
                        return;
                    _tokenStatus = value;
                }
            }
        }

        internal string AuthenticatedToken
        {
            get
            {
                if (TokenStatus == TokenStatusStates.RenewInProgress)
                {
                    // Don't request another token until the previous token renew process completes.
                    // Wait several times the interval time that we set in order to make sure that the operation has been completed.
                    Log.WriteLine(LogLevel.Info, LogName, "Thread-'{0}' : Waiting for previous token renew process to complete.", Thread.CurrentThread.ManagedThreadId);
                    // Allows about twice the renew wait: with 2000 ms, 2000 / 40 = 50 and retries
                    // = 101, so the loop sleeps up to 102 times (about 4 s) before it times out.
                    int retries = 2 * (_waitBeforeTokenRenew / TokenRenewInProgressCheckIntervals) + 1;
                    int retry = 0;
                    while (TokenStatus == TokenStatusStates.RenewInProgress)
                    {
                        if (retry > retries)
                            throw new TimeoutException("Timeout occurred while waiting for last token renew to complete.");
                        Thread.Sleep(TokenRenewInProgressCheckIntervals);
                        retry++;
                    }
                    Log.WriteLine(LogLevel.Info, LogName, "Thread-'{0}' : Finished waiting for previous token renew process.", Thread.CurrentThread.ManagedThreadId);
                }

                // Fast path without the lock; the check is repeated under the lock because another
                // thread may have finished a renewal while this one waited.
                if (TokenStatus == TokenStatusStates.Ok)
                    return _authenticatedToken;

                lock (AuthenticatedTokenLock)
                {
                    // Don't request another token until the private token is set in the parameter _authenticatedToken.
                    if (_tokenStatus == TokenStatusStates.Ok)
                        return _authenticatedToken;

                    TokenStatus = TokenStatusStates.RenewInProgress;
                    Log.WriteLine(LogLevel.Info, LogName, "Thread-'{0}' : Token renew attempted.", Thread.CurrentThread.ManagedThreadId);

                    try
                    {
                        // The first fetch, when there is no ticket yet, runs at once; replacing an
                        // existing ticket first sleeps while holding the lock, so other readers
                        // keep waiting.
                        if (!string.IsNullOrEmpty(_authenticatedToken))
                        {
                            Thread.Sleep(_waitBeforeTokenRenew);
                        }
                        _authenticatedToken = GetAuthenticatedToken();
                        Log.WriteLine(LogLevel.Info, LogName, "Thread-'{0}' : Token renew successful.", Thread.CurrentThread.ManagedThreadId);
                        lock (TokenStatusUpdateLock)
                        {
                            _tokenStatus = TokenStatusStates.Ok;
                        }
                        return _authenticatedToken;
                    }
                    catch
                    {
                        // The field keeps its earlier ticket; since the status is not Ok, the next
                        // read tries to renew again.
                        lock (TokenStatusUpdateLock)
                        {
                            _tokenStatus = TokenStatusStates.RenewFailed;
                        }
                        Log.WriteLine(LogLevel.Info, LogName, "Thread-'{0}' : Token renew failed.", Thread.CurrentThread.ManagedThreadId);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the username and password as form fields to the auth endpoint and returns the
        /// ticket field of the JSON reply. A status other than OK becomes an
        /// UnauthorizedAccessException carrying the response's error message; that error and any
        /// other failure is logged and rethrown.
        /// </summary>
        private string GetAuthenticatedToken()
        {
            var client = new RestClient(_connection);
            var requestToken = new RestRequest("/api/v1/auth");
            requestToken.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            requestToken.AddParameter("username", _username);
            requestToken.AddParameter("password", _password);

            try
            {
                IRestResponse loginResponse = client.Post(requestToken);
                if (!loginResponse.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Failed to get authenticated token.");
                    throw new UnauthorizedAccessException(loginResponse.ErrorMessage);
                }
                return SimpleJson.DeserializeObject<JsonObject>(loginResponse.Content)["ticket"].ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to get authenticated token.", ex);
                throw;
            }
        }
    }
}
