/*
 * Obtains sign-in cookies by driving a real browser through Selenium until the user has signed in
 * and a named cookie appears. Cookies collect in Container, which LoadCookies fills from the
 * CacheLocation file and SaveCookies writes back when UseCache is set. GetAuthenticatedCookies and
 * GetAuthenticatedCookieContainer answer from Container first. Only when a named cookie is missing
 * or expired do they ask Prompt, start a driver, poll GetCookiesWithName and save. The browser is
 * chosen from the WebAuthBrowser setting and the registry's browser list, and Edge and Chrome
 * drivers are downloaded when they fall out of step with the browser.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Talnelio.Common.ExecutionReport;
using Cookie = System.Net.Cookie;
using Log = Talnelio.Common.Logging.Log;
using LogLevel = Talnelio.Common.Logging.LogLevel;

namespace Talnelio.Common.WebAuth
{
    /// <summary>
    ///     SeleniumAuthenticator
    /// </summary>
    public class SeleniumAuthenticator
    {
        private const string LogName = "SeleniumAuthenticator";
        /// <summary>
        /// Reads the registry once per process, on first use, and ToArray runs GetBrowsers to its
        /// end. If the registry could not be read, the array is empty, and IsBrowserInstalled then
        /// reports every browser as installed.
        /// </summary>
        private static readonly Lazy<Browser[]> InstalledBrowsers = new Lazy<Browser[]>(() => GetBrowsers().ToArray());

        /// <summary>
        ///     Authentication prompt
        /// </summary>
        internal Func<bool> Prompt { get; set; }

        /// <summary>
        ///     Should the cached copy of the Cookies be used
        /// </summary>
        public bool UseCache { get; set; }

        /// <summary>
        ///     Location of the Cache file
        /// </summary>
        public string CacheLocation { get; set; } = string.Empty;

        /// <summary>
        ///     Container
        /// </summary>
        internal CookieContainer Container { get; set; } = new CookieContainer();

        /// <summary>
        ///     checks if an instance of the browser we search for exists
        /// </summary>
        /// <returns>Path to the executable</returns>
        public string GetInstalledBrowserPath(string browserName)
        {
            // browserName is a regular expression matched anywhere in each display name, ignoring
            // case, so "edge" matches any name containing it. The first match in registry order
            // wins, and null comes back when nothing matches.
            return InstalledBrowsers.Value.FirstOrDefault(b => Regex.IsMatch(b.Name, browserName, RegexOptions.IgnoreCase))
                ?.Path;
        }

        /// <summary>
        /// Lists the browsers registered under StartMenuInternet. It tries the WOW6432Node key
        /// first and the native key only when the first is absent, so the two lists are never
        /// merged. Each subkey gives a display name from its default value, a path from
        /// shell\open\command, an icon from DefaultIcon and a version from the executable's
        /// FileVersion.
        /// </summary>
        private static IEnumerable<Browser> GetBrowsers()
        {
            RegistryKey browserKeys;
            string[] subKeyNames;
            try
            {
                // Get Browsers
                browserKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet") ??
                              Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
                // Neither key exists, so the sequence is empty.
                if (browserKeys == null)
                {
                    Log.DebugWrite(LogName, "Could not open registry");
                    yield break;
                }

                subKeyNames = browserKeys.GetSubKeyNames();
            }
            catch (Exception ex)
            {
                Log.DebugWrite(LogName, ex, "Failed to read regedit");
                yield break;
            }

            foreach (string subKeyName in subKeyNames)
            {
                var browser = new Browser();
                try
                {
                    using RegistryKey subKey = browserKeys.OpenSubKey(subKeyName);
                    // A subkey removed between listing and opening is skipped.
                    if (subKey == null)
                    {
                        continue;
                    }

                    // Get Browser Name
                    browser.Name = (string) subKey.GetValue(null);

                    // Get Executable Path
                    using RegistryKey regKeyAppPath = subKey.OpenSubKey("shell\\open\\command");
                    // Only a value quoted at both ends loses its quotes, e.g. "C:\b\x.exe" becomes
                    // C:\b\x.exe. A command that still carries arguments stays whole;
                    // GetVersionInfo then throws on it, and the catch below drops the entry.
                    browser.Path = StripQuotes(regKeyAppPath?.GetValue(null)?.ToString());

                    // Get Favicon Path
                    using RegistryKey regIconKey = subKey.OpenSubKey("DefaultIcon");
                    browser.IconPath = StripQuotes(regIconKey?.GetValue(null)?.ToString());

                    // Get File Version
                    browser.Version = !string.IsNullOrEmpty(browser.Path)
                        ? FileVersionInfo.GetVersionInfo(browser.Path).FileVersion
                        : "unknown";
                }
                catch (Exception exception)
                {
                    // A failure on one entry drops only that browser; the other entries are still
                    // listed.
                    Log.DebugWrite(LogName, exception, "Failed to read value from regedit");
                    continue;
                }

                yield return browser;
            }

            // Reached because InstalledBrowsers enumerates to the end; the yield break paths above
            // return before this point.
            browserKeys.Close();
        }

        /// <summary>
        ///     Downloads a driver archive in the downloader window; throws unless the download completed.
        /// </summary>
        private static void DownloadDriver(string url, string fileName)
        {
            // ShowDialog blocks while the form downloads. Any result other than OK throws,
            // including Abort on a failed download or the user closing the window, and both driver
            // installers wrap that exception in their own.
            using (var form = new TalnelioDownloaderForm(url, fileName))
            {
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    throw new Exception("Could not download " + url);
                }
            }
        }

        /// <summary>
        /// Null or empty becomes empty, so a missing command value leaves Path empty and Version
        /// set to "unknown".
        /// </summary>
        private static string StripQuotes(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            if (s.EndsWith("\"") && s.StartsWith("\""))
            {
                return s.Substring(1, s.Length - 2);
            }

            return s;
        }

        /// <summary>
        ///     Loads cookies from cache
        /// </summary>
        internal void LoadCookies()
        {
            // Replaces Container rather than merging into it; with caching on, a missing or
            // unreadable file gives an empty container. Call it before the GetAuthenticated
            // methods, or they start from whatever Container already holds.
            Container = UseCache ? CookieContainerHelpers.ReadCookiesFromDisk(CacheLocation) : new CookieContainer();
        }

        /// <summary>
        ///     Saves cookies to cache
        /// </summary>
        internal void SaveCookies()
        {
            if (UseCache)
            {
                // Overwrites the cache file with the whole container, including the cookies of
                // every site it holds.
                CookieContainerHelpers.WriteCookiesToDisk(CacheLocation, Container);
            }
        }

        /// <summary>
        ///     Clears cookies
        /// </summary>
        public void ClearCookies()
        {
            // The file is deleted only when caching is on; the in-memory container is reset either
            // way.
            if (UseCache && File.Exists(CacheLocation))
            {
                File.Delete(CacheLocation);
            }

            Container = new CookieContainer();
        }

        /// <summary>
        ///     Invokes this authenticator asynchronously
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <param name="cookieName">Cookie Name</param>
        /// <returns>returns cookie collection for the URI</returns>
        public CookieCollection GetAuthenticatedCookies(System.Uri uri, string cookieName)
        {
            // Fast path: when a named, unexpired cookie is already in Container, every cookie for
            // the URI is returned without opening a browser.
            CookieCollection collection = GetValidCookies(uri, cookieName);
            if (collection != null)
            {
                return collection;
            }

            // A null Prompt means go ahead without asking; a Prompt that returns false cancels
            // with null.
            if (Prompt != null && !Prompt())
            {
                return null;
            }

            // Disposing the driver at the end of the block closes the browser window.
            using (IWebDriver driver = GetDefaultDriver())
            {
                INavigation nav = driver.Navigate();

                nav.GoToUrl(uri);

                // Until calls GetCookiesWithName repeatedly for up to 300 seconds and returns once
                // it is true. If the cookie never appears, it throws WebDriverTimeoutException to
                // the caller.
                WebDriverWait waitForSignIn = new WebDriverWait(driver, TimeSpan.FromSeconds(300));
                if (!waitForSignIn.Until(d => GetCookiesWithName(d, cookieName)))
                {
                    return null;
                }

                // We got the cookies add them to the cache
                SaveCookies();

                // Container now holds the cookies GetCookiesWithName copied from the browser, plus
                // anything loaded earlier.
                return Container.GetCookies(uri);
            }
        }

        /// <summary>
        ///     Gets a cookie container including cookies for the specified uris/names
        /// </summary>
        /// <param name="pairs">URI keys and name values</param>
        /// <returns>valid cookie container with collection</returns>
        internal CookieContainer GetAuthenticatedCookieContainer(IExecutionReport report,
            IEnumerable<KeyValuePair<System.Uri, string>> pairs)
        {
            // Materialised once because Any, Where and First below each walk the sequence.
            KeyValuePair<System.Uri, string>[] pairArray =
                pairs as KeyValuePair<System.Uri, string>[] ?? pairs.ToArray();
            // If every pair already has a valid cookie, no browser opens. An empty sequence also
            // returns here, which is why First further down always has an element.
            if (!pairArray.Any(x => GetValidCookies(x.Key, x.Value) == null))
            {
                return Container;
            }

            if (Prompt != null && !Prompt())
            {
                return null;
            }

            report?.ERDebug("Valid cookie not found, opening web browser for site collection authentication..");

            // One browser session serves every pair, so signing in on one site can carry over to
            // the next.
            using (IWebDriver driver = GetDefaultDriver())
            {
                INavigation nav = driver.Navigate();
                WebDriverWait waitForSignIn = new WebDriverWait(driver, TimeSpan.FromSeconds(300));

                // Where runs lazily as the loop advances, so cookies copied while waiting on an
                // earlier pair are seen before a later pair is tested. For example, if signing in
                // at the site already stores the named cookie for the root URI, the root is never
                // visited.
                foreach (KeyValuePair<System.Uri, string> pair in pairArray.Where(pair =>
                    Container.GetCookies(pair.Key)[pair.Value] == null))
                {
                    // The user signs in in this window, and the wait below polls until the pair's
                    // cookie is visible to the driver.
                    nav.GoToUrl(pair.Key);

                    // Make sure that we actually got the cookies
                    if (!waitForSignIn.Until(d => GetCookiesWithName(d, pair.Value)))
                    {
                        throw new AuthenticationException("Failed to authenticate");
                    }
                }

                // Add cache location if not assigned
                if (string.IsNullOrEmpty(CacheLocation))
                {
                    // When no cache file was set, the path comes from Utils for the first pair's
                    // URI; SaveCookies still writes only if UseCache is on.
                    string siteUrl = pairArray.First().Key.ToString();
                    CacheLocation = Utils.GetTalnelioSiteCookie(siteUrl);
                }

                // We got the cookies add them to the cache
                SaveCookies();

                return Container;
            }
        }

        /// <summary>
        /// Returns the whole collection for the URI, not just the named cookie, or null when that
        /// cookie is missing or expired.
        /// </summary>
        private CookieCollection GetValidCookies(System.Uri uri, string name)
        {
            CookieCollection collection = Container.GetCookies(uri);
            Cookie cookie = collection[name];

            return cookie == null || cookie.Expired ? null : collection;
        }

        /// <summary>
        /// Wait predicate: false while an alert blocks the page or while the named cookie is
        /// absent. Once the cookie exists, every cookie the driver sees for the current page is
        /// copied into Container, so callers also get the cookies that accompany it.
        /// </summary>
        internal bool GetCookiesWithName(IWebDriver driver, string name)
        {
            try
            {
                if (IsDialogPresent(driver))
                {
                    return false;
                }

                IOptions options = driver.Manage();
                if (options.Cookies.GetCookieNamed(name) == null)
                {
                    return false;
                }

                foreach (OpenQA.Selenium.Cookie cookie in options.Cookies.AllCookies)
                {
                    // The path is forced to "/" so the cookie matches every path on its domain. A
                    // session cookie with no expiry gets two days from now, so it survives the
                    // cache and GetValidCookies' expiry check.
                    var c = new Cookie(cookie.Name, cookie.Value, "/", cookie.Domain)
                    {
                        Expires = cookie.Expiry ?? DateTime.Now.AddDays(2)
                    };

                    Container.Add(c);
                }

                return true;
            }
            catch (UnhandledAlertException ex)
            {
                // An alert appeared while cookies were being read; returning false keeps the wait
                // polling.
                Log.DebugWrite(LogName, ex, "Failed to get cookies");

                return false;
            }
            catch (NoSuchWindowException)
            {
                // Browser window was closed
                throw;
            }
            catch (WebDriverException)
            {
                // Browser window was closed
                throw;
            }
        }

        /// <summary>
        /// Reading Title throws UnhandledAlertException while an alert is open. The Edge and
        /// Firefox drivers are created with UnhandledPromptBehavior.Ignore, which leaves the alert
        /// in place; the title value itself is unused.
        /// </summary>
        private static bool IsDialogPresent(IWebDriver driver)
        {
            try
            {
                var title = driver.Title;
                return false;
            }
            catch (UnhandledAlertException)
            {
                return true;
            }
        }

        private static IWebDriver GetDefaultDriver()
        {
            // The setting is matched ignoring case, then upper-cased for the switch. For example,
            // "Chrome" with a Chrome entry in the registry gives "CHROME"; with no setting, the
            // first installed of edge, chrome, firefox and internet explorer is used.
            string browser = CheckGivenBrowserIsInstalled(ConfigurationManager.AppSettings["WebAuthBrowser"]?.ToLower())?.ToUpper();

            // An installed name outside these four, or "" when nothing is found, falls through to
            // Firefox, which itself falls back to Chrome and then Internet Explorer.
            switch (browser)
            {
                case "EDGE":
                    return GetMsEdgeDriver();
                case "CHROME":
                    return GetChromeDriver();
                case "FIREFOX":
                    return GetFirefoxDriver();
                case "INTERNET EXPLORER":
                    return GetInternetExplorerDriver();
            }

            // Defaults to Firefox driver
            return GetFirefoxDriver();
        }

        /// <summary>
        /// The configured name wins only if it is installed; otherwise the fixed order edge,
        /// chrome, firefox, internet explorer decides. With an empty registry list every check is
        /// true, so the configured name, or else edge, is chosen.
        /// </summary>
        private static string CheckGivenBrowserIsInstalled(string browserName)
        {
            browserName = browserName?.ToLower();
            if (!string.IsNullOrEmpty(browserName) && IsBrowserInstalled(browserName))
            {
                return browserName;
            }

            if (IsBrowserInstalled("edge"))
            {
                return "edge";
            }

            if (IsBrowserInstalled("chrome"))
            {
                return "chrome";
            }

            if (IsBrowserInstalled("firefox"))
            {
                return "firefox";
            }

            if (IsBrowserInstalled("internet explorer"))
            {
                return "internet explorer";
            }

            return "";
        }

        /// <summary>
        /// Keeps msedgedriver.exe beside the entry assembly in step with the installed Edge. When
        /// the driver's FileVersion differs from the browser's registry version, it downloads the
        /// matching archive, deletes the old driver and extracts the new one in its place. Returns
        /// the Edge executable path for EdgeOptions.BinaryLocation, or null when there is no Edge
        /// entry or no entry assembly.
        /// </summary>
        internal static string EnsureLatestMsEdgeDriverIsInstalled()
        {
            // Ensure latest edge driver - Ensure correct driver has been downloaded - use the edge driver for this version of edge

            // File API
            // https://msedgedriver.azureedge.net/101.0.1210.32/edgedriver_win32.zip
            // https://msedgedriver.azureedge.net/101.0.1210.39/edgedriver_win32.zip

            string edgePath = null;
            try
            {
                // GetEntryAssembly can be null in some hosts; then no driver check runs and null
                // is returned.
                string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
                if (folder != null)
                {
                    string driverLocation = Path.Combine(folder, "msedgedriver.exe");
                    string driverVersion = string.Empty;

                    if (File.Exists(driverLocation))
                    {
                        // A missing driver leaves the version empty, which never equals a real
                        // browser version, so a download follows.
                        driverVersion = FileVersionInfo.GetVersionInfo(driverLocation).FileVersion;
                    }

                    Browser browser = InstalledBrowsers.Value.FirstOrDefault(b =>
                        Regex.IsMatch(b.Name, "edge", RegexOptions.IgnoreCase));

                    string version = browser?.Version;
                    edgePath = browser?.Path;

                    // An unknown version has no driver to download; the driver in place stays.
                    if (version == null || version.Equals(driverVersion))
                    {
                        // No need to update driver
                        return edgePath;
                    }

                    // The archive is chosen by the browser's own file version, so the driver and
                    // browser builds match.
                    string url = $"https://msedgedriver.azureedge.net/{version}/edgedriver_win32.zip";

                    // The archive goes to the temp folder, while the driver is extracted beside
                    // the application.
                    var fileName = Path.GetTempPath() + "edgedriver_win32.zip";

                    DownloadDriver(url, fileName);

                    // Extract and replace edge driver

                    // Delete only if exists
                    if (File.Exists(driverLocation))
                    {
                        // ZipFile.ExtractToDirectory does not overwrite existing files, so the old
                        // driver and the notes folder are removed first.
                        File.Delete(driverLocation);
                    }

                    // Delete folder if exists
                    if (Directory.Exists(Path.Combine(folder, "Driver_Notes")))
                    {
                        Directory.Delete(Path.Combine(folder, "Driver_Notes"), true);
                    }

                    ZipFile.ExtractToDirectory(fileName, folder);

                    // Delete folder if exists
                    if (Directory.Exists(Path.Combine(folder, "Driver_Notes")))
                    {
                        // The notes folder that comes with the archive is not kept.
                        Directory.Delete(Path.Combine(folder, "Driver_Notes"), true);
                    }

                    if (File.Exists(fileName))
                    {
                        // The temp archive is deleted only after a successful extract.
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, a refused download included, is logged and rethrown wrapped, so
                // the Edge driver is never started.
                Log.WriteLine(LogLevel.Error, LogName, "The Edge driver for your browser could not be downloaded", ex);
                throw new Exception("The Edge driver for your browser could not be downloaded", ex);
            }

            return edgePath;
        }

        private static IWebDriver GetMsEdgeDriver()
        {
            // Without an Edge entry, Chrome is tried, then Internet Explorer.
            if (!IsBrowserInstalled("edge"))
            {
                return GetChromeDriver();
            }

            string edgePath = EnsureLatestMsEdgeDriverIsInstalled();

            // Ignore leaves alerts open so IsDialogPresent can detect them during the wait.
            var options = new OpenQA.Selenium.Edge.EdgeOptions
            {
                BinaryLocation = edgePath,
                UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore
            };

            OpenQA.Selenium.Edge.EdgeDriverService service = OpenQA.Selenium.Edge.EdgeDriverService.CreateDefaultService();
            // Keeps the driver's console window from showing.
            service.HideCommandPromptWindow = true;

            return new OpenQA.Selenium.Edge.EdgeDriver(service, options);
        }

        private static IWebDriver GetFirefoxDriver()
        {
            // No driver is downloaded for Firefox; a missing Firefox falls back to Chrome, then to
            // Internet Explorer.
            if (!IsBrowserInstalled("firefox"))
            {
                return GetChromeDriver();
            }

            var options = new OpenQA.Selenium.Firefox.FirefoxOptions
            {
                UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore
            };

            OpenQA.Selenium.Firefox.FirefoxDriverService service = OpenQA.Selenium.Firefox.FirefoxDriverService.CreateDefaultService();
            service.HideCommandPromptWindow = true;

            return new OpenQA.Selenium.Firefox.FirefoxDriver(service, options);
        }

        private static IWebDriver GetChromeDriver()
        {
            // Internet Explorer is the last resort and is started without an install check.
            if (!IsBrowserInstalled("chrome"))
            {
                return GetInternetExplorerDriver();
            }

            // Runs before the service is created, so any updated chromedriver.exe is already on
            // disk when the driver starts.
            EnsureLatestChromeDriverIsInstalled();
            OpenQA.Selenium.Chrome.ChromeDriverService service = OpenQA.Selenium.Chrome.ChromeDriverService.CreateDefaultService();
            service.HideCommandPromptWindow = true;
            var options = new OpenQA.Selenium.Chrome.ChromeOptions();

            options.AddArguments("disable-infobars"); // disabling Chrome notification info bar

            options.AddExcludedArgument("enable-automation");
            options.AddAdditionalChromeOption("useAutomationExtension", false);

            return new OpenQA.Selenium.Chrome.ChromeDriver(service, options);
        }

        private static IWebDriver GetInternetExplorerDriver()
        {
            // These flags let the Internet Explorer driver start without checking protected-mode
            // and zoom settings.
            var options = new OpenQA.Selenium.IE.InternetExplorerOptions
            {
                IntroduceInstabilityByIgnoringProtectedModeSettings = true,
                IgnoreZoomLevel = true
            };

            OpenQA.Selenium.IE.InternetExplorerDriverService service = OpenQA.Selenium.IE.InternetExplorerDriverService.CreateDefaultService();
            service.HideCommandPromptWindow = true;

            return new OpenQA.Selenium.IE.InternetExplorerDriver(service, options);
        }

        /// <summary>
        /// key is a regular expression matched anywhere in each registry display name, ignoring
        /// case. An empty list, or any exception (such as a missing display name making Regex
        /// throw), yields true, so callers try the driver anyway.
        /// </summary>
        private static bool IsBrowserInstalled(string key)
        {
            try
            {
                Log.DebugWrite(LogName, "Checking if browser is installed or not. {0}", key);

                // If no browsers could be read, assume it is installed
                if (InstalledBrowsers.Value.Length == 0)
                {
                    return true;
                }

                return InstalledBrowsers.Value.Any(x => Regex.IsMatch(x.Name, key, RegexOptions.IgnoreCase));
            }
            catch (Exception e)
            {
                Log.DebugWrite(LogName, e, "Failed to check for installed browser. Sending True for browser check");
                // Old OS likes windows 7 needs this.
                return true; // default
            }
        }

        /// <summary>
        /// Keeps chromedriver.exe in the working directory in step with the installed Chrome.
        /// chrome-driver.dat, also in the working directory, records "browserVersion,driverId". A
        /// download happens only when the browser version differs from the record and the latest
        /// driver id for its first three version parts also differs.
        /// </summary>
        internal static void EnsureLatestChromeDriverIsInstalled()
        {
            // Ensure latest chrome driver - Ensure correct driver has been downloaded - use the chrome driver for this version of chrome

            // File API
            // https://chromedriver.storage.googleapis.com/LATEST_RELEASE_98.0.4758
            // https://chromedriver.storage.googleapis.com/98.0.4758.48/chromedriver_win32.zip

            try
            {
                string driverVersion = "";
                string driverId = "";
                // A missing file, or one with fewer fields, leaves empty or null values that match
                // nothing, which forces the lookup below.
                if (File.Exists("chrome-driver.dat"))
                {
                    string[] chromeData = File.ReadAllText("chrome-driver.dat").Split(',');
                    driverVersion = chromeData.ElementAtOrDefault(0);
                    driverId = chromeData.ElementAtOrDefault(1);
                }

                string version = InstalledBrowsers.Value.FirstOrDefault(b =>
                        Regex.IsMatch(b.Name, "chrome", RegexOptions.IgnoreCase))
                    ?.Version;

                // An unknown version has no driver to download; the driver in place stays.
                if (version == null || version.Equals(driverVersion))
                {
                    // No need to update driver
                    return;
                }

                string[] versionParts = version.Split('.');
                string baseLatestUrl =
                    $"https://chromedriver.storage.googleapis.com/LATEST_RELEASE_{string.Join(".", versionParts.Take(3))}";

                // Now we get actual URL
                string id;
                using (var agent = new WebClient())
                {
                    // The response body is used as-is as the driver id in the download path.
                    id = agent.DownloadString(baseLatestUrl);
                }

                // The driver id matches the record, so only the browser version in the record is
                // refreshed and nothing is downloaded.
                if (id.Equals(driverId))
                {
                    // No need to update driver
                    File.WriteAllText("chrome-driver.dat", string.Join(",", version, id));
                    return;
                }

                string url = $"https://chromedriver.storage.googleapis.com/{id}/chromedriver_win32.zip";

                var fileName = "chromedriver_win32.zip";

                DownloadDriver(url, fileName);

                // Extract and replace chrome driver

                // Delete only if exists
                if (File.Exists("chromedriver.exe"))
                {
                    // Removed first because ExtractToDirectory does not overwrite an existing
                    // file.
                    File.Delete("chromedriver.exe");
                }


                ZipFile.ExtractToDirectory(fileName, Directory.GetCurrentDirectory()); // This should cause actual update

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Written only after a successful extract, so a failed update is retried on the
                // next call.
                File.WriteAllText("chrome-driver.dat", string.Join(",", version, id));
            }
            catch (Exception e)
            {
                // Any failure, including a refused download or a failed lookup, is rethrown
                // wrapped, so GetChromeDriver fails without starting a browser.
                throw new Exception("Latest chrome driver for your browser could not be downloaded", e);
            }
        }
    }
}
