using System;
using System.Configuration;
using System.Threading.Tasks;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter.Utilities
{
    /// <summary>
    /// Renders a Content Server form page to PDF in a headless browser. The page is opened with
    /// the server's LLCookie session, because form pages are not served for a REST ticket.
    /// </summary>
    internal static class FormUtilities
    {
        const string LogName = "OpenText Content Server Exporter";

        /// <summary>
        /// App setting that holds the path of the Chromium or Chrome executable used for forms.
        /// </summary>
        internal const string BrowserPathSettingName = "ContentServerFormsBrowserPath";

        private static readonly string[] BrowserArgs = { "--no-sandbox", "--headless" };

        /// <summary>
        /// Opens the form's URL (the item's EditForm link) with the cookie set on the page and
        /// prints it to destPath. Each failed attempt is logged, and the method tries up to
        /// retryAttempts times (at least once). Returns false, with an error in the report, when no
        /// attempt succeeded or there is no cookie to sign in with.
        /// </summary>
        internal static async Task<bool> DownloadFormToPdf(Item item, string destPath, CookieParam cookie, IExecutionReport executionReport, int retryAttempts)
        {
            string url = item.Url;
            if (cookie == null)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not render the form '{0}' to PDF: no LLCookie session was found", item.Name);
                executionReport.AddEntry(ExecutionReportEntryType.Error,
                    "Could not render the form '" + item.Name + "' to PDF: no LLCookie session was found");
                return false;
            }

            var launchOptions = new LaunchOptions
            {
                Headless = true,
                ExecutablePath = ConfigurationManager.AppSettings[BrowserPathSettingName],
                Args = BrowserArgs
            };

            Exception lastException = null;
            int attempts = Math.Max(1, retryAttempts);
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Rendering the form '{0}' to PDF from '{1}' at attempt: '{2}'", item.Name, url, attempt);
                IBrowser browser = null;
                try
                {
                    browser = await Puppeteer.LaunchAsync(launchOptions).ConfigureAwait(false);
                    var page = await browser.NewPageAsync().ConfigureAwait(false);
                    await page.SetCookieAsync(cookie).ConfigureAwait(false);
                    var response = await page.GoToAsync(url, WaitUntilNavigation.Networkidle0).ConfigureAwait(false);
                    if (response == null || !response.Ok)
                    {
                        throw new Exception("The form page answered " + (response == null ? "nothing" : ((int)response.Status).ToString()));
                    }

                    await page.PdfAsync(destPath, new PdfOptions { Format = PaperFormat.A4, PrintBackground = true }).ConfigureAwait(false);
                    Log.WriteLine(LogLevel.Trace, LogName, "Rendered the form '{0}' to PDF: '{1}'", item.Name, destPath);
                    return true;
                }
                catch (Exception e)
                {
                    lastException = e;
                    Log.WriteLine(LogLevel.Warning, LogName, "Rendering the form '{0}' to PDF failed at attempt: '{1}'", item.Name, attempt, e);
                }
                finally
                {
                    if (browser != null)
                    {
                        try
                        {
                            await browser.CloseAsync().ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "Could not close the browser used for the form '{0}'", item.Name, e);
                        }
                    }
                }
            }

            Log.WriteLine(LogLevel.Error, LogName, "Could not render the form '{0}' to PDF", item.Name, lastException);
            executionReport.AddEntry(ExecutionReportEntryType.Error, "Could not render the form '" + item.Name + "' to PDF", lastException);
            return false;
        }
    }
}
