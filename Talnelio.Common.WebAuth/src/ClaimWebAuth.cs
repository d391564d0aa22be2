using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Talnelio.Common.ExecutionReport;
using System.Collections.Generic;
using System.Net;

namespace Talnelio.Common.WebAuth
{
    /// <summary>
    ///     ClaimWebAuth
    /// </summary>
    public class ClaimWebAuth
    {
        private readonly System.Uri _siteUri;

        /// <summary>
        ///     ClaimWebAuth
        /// </summary>
        /// <param name="siteUrl"></param>
        public ClaimWebAuth(string siteUrl)
        {
            _siteUri = new System.Uri(siteUrl);
        }

        /// <summary>
        ///     GetCookies
        /// </summary>
        /// <param name="report"></param>
        /// <param name="cookiesName"></param>
        /// <returns></returns>
        public CookieCollection GetCookies(IExecutionReport report, string cookiesName)
        {
            report?.ERDebug("Checking if a valid cookie exists...");

            string siteUrlString = _siteUri.AbsoluteUri;

            var auth = new SeleniumAuthenticator
            {
                UseCache = true,
                CacheLocation = Utils.GetTalnelioSiteCookie(siteUrlString)
            };

            auth.LoadCookies();


            // Here we ensure cookies for site collection
            var list = new List<KeyValuePair<System.Uri, string>>
            {
                new KeyValuePair<System.Uri, string>(_siteUri, cookiesName)
            };

            // Ensure cookies for root site as well, This might be an issue if not able to open root site URL
            var rootUrl = Utils.GetSiteUrl(siteUrlString);
            if (string.Compare(siteUrlString, rootUrl, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Make sure the root url is different
                list.Add(new KeyValuePair<System.Uri, string>(new System.Uri(rootUrl),
                    cookiesName));
            }

            CookieContainer container = auth.GetAuthenticatedCookieContainer(report, list);

            return container.GetCookies(_siteUri);
        }
    }
}
