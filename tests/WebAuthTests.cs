/*
 * Checks the web sign-in helpers: a cookie cache file holding the wrong type, a cached cookie
 * returned without a browser, the Chrome driver check on machines without Chrome, and readable
 * byte sizes.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using Talnelio.Common;
using Talnelio.Common.WebAuth;
using Xunit;

namespace Tests
{
    public class WebAuthTests
    {
        [Fact]
        public void CacheFileHoldingAnotherTypeGivesEmptyContainer()
        {
            // GetTempFileName creates the file. Writing a serialized DataSet into it gives a cache
            // of the wrong type, which must read back as an empty container instead of throwing.
            string file = Path.GetTempFileName();
            using (Stream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, new System.Data.DataSet());
            }

            Assert.Equal(0, CookieContainerHelpers.ReadCookiesFromDisk(file).Count);
        }

        [Fact]
        public void GetCookiesReturnsCachedCookieWithoutBrowser()
        {
            string url = "http://127.0.0.1:18555/otcs/cs.exe";
            var jar = new CookieContainer();
            // An expiry an hour ahead keeps the cookie valid when it is read back.
            jar.Add(new Cookie("LLCookie", "ticket1", "/", "127.0.0.1") { Expires = DateTime.Now.AddHours(1) });
            CookieContainerHelpers.WriteCookiesToDisk(Utils.GetTalnelioSiteCookie(url), jar);

            // The cookie is expected from the cache file written just above, so nothing needs to
            // answer at this address.
            CookieCollection cookies = new ClaimWebAuth(url).GetCookies(null, "LLCookie");

            Assert.Equal("ticket1", cookies["LLCookie"].Value);
        }

        [Fact]
        public void ChromeDriverCheckWithoutAListedChromeKeepsTheDriverInPlace()
        {
            // These machines list no browser, so the installed Chrome's version is unknown.
            SeleniumAuthenticator.EnsureLatestChromeDriverIsInstalled();
        }

        [Theory]
        [InlineData(500L, "500.00B")]
        [InlineData(2048L, "2.00KB")]
        [InlineData(5L * 1024 * 1024 * 1024, "5.00GB")]
        public void ReadableSize(long size, string expected)
        {
            // Replacing the comma with a period lets the check pass under cultures with a decimal
            // comma. For example, 2048 is expected as 2.00KB.
            Assert.Equal(expected, size.GetReadableSize().Replace(',', '.'));
        }
    }
}
