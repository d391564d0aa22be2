namespace Talnelio.Common.EcmContentServerExporter
{
    /// <summary>
    /// 	Contains a value that indicates whether the cookies are expired (0), whether renewal is in progress (1), whether they are valid (2), or whether renewal failed (3).
    /// </summary>
    enum CookiesStatusStates
    {
        /// <summary>
        /// 	Indicates that the cookies are expired, and not renewal is in progress.
        /// </summary>
        Expired,
        /// <summary>
        /// 	Indicates that the delegated authentication class is attempting to renew the cookies.
        /// </summary>
        RenewInProgress,
        /// <summary>
        /// 	Indicates that the cookies are valid.
        /// </summary>
        Ok,
        /// <summary>
        /// 	Indicates that an attempt to renew the cookies has failed.
        /// </summary>
        RenewFailed,
    }

    /// <summary>
    /// 	Contains a value that indicates whether the token is expired (0), whether renewal is in progress (1), whether it is valid (2), or whether renewal failed (3).
    /// </summary>
    enum TokenStatusStates
    {
        /// <summary>
        /// 	Indicates that the token is expired, and not renewal is in progress.
        /// </summary>
        Expired,
        /// <summary>
        /// 	Indicates that the delegated authentication class is attempting to renew the token.
        /// </summary>
        RenewInProgress,
        /// <summary>
        /// 	Indicates that the token is valid.
        /// </summary>
        Ok,
        /// <summary>
        /// 	Indicates that an attempt to renew the token has failed.
        /// </summary>
        RenewFailed,
    }
}
