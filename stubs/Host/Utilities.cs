// Stands in for the host program's small utilities (Talnelio.Common.EcmExporter): file names, XML text, HTML text, time
// zones, downloads and embedded bitmaps.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    public static class FileUtil
    {
        /// <summary>The name with every character that a file name may not hold replaced by an underscore.</summary>
        public static string GetValidFileSystemName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            string valid = new string(name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
            return valid.Trim().TrimEnd('.');
        }
    }

    public static class XmlUtils
    {
        public static string RemoveInvalidXmlCharacters(string text) =>
            text == null ? null : new string(text.Where(XmlConvert.IsXmlChar).ToArray());
    }

    public static class TextUtils
    {
        public static string StripHtmlTags(string html) =>
            html == null ? null : WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
    }

    /// <summary>A Windows time zone name and the IANA zone of the same place.</summary>
    public class MapZone
    {
        public MapZone(string windowsTimeZone, string ianaTimeZone)
        {
            WindowsTimeZone = windowsTimeZone;
            IANATimeZone = ianaTimeZone;
        }

        public string WindowsTimeZone { get; }
        public string IANATimeZone { get; }
    }

    /// <summary>Converts the server's local times to UTC from the zone the user chose.</summary>
    public static class TimeZoneConverter
    {
        public static IEnumerable<MapZone> ZoneStandardMaps { get; } = new[]
        {
            new MapZone("UTC", "Etc/UTC"),
            new MapZone("GMT Standard Time", "Europe/London"),
            new MapZone("W. Europe Standard Time", "Europe/Berlin"),
            new MapZone("Romance Standard Time", "Europe/Paris"),
            new MapZone("Central Europe Standard Time", "Europe/Budapest"),
            new MapZone("E. Europe Standard Time", "Europe/Chisinau"),
            new MapZone("Eastern Standard Time", "America/New_York"),
            new MapZone("Central Standard Time", "America/Chicago"),
            new MapZone("Mountain Standard Time", "America/Denver"),
            new MapZone("Pacific Standard Time", "America/Los_Angeles"),
            new MapZone("India Standard Time", "Asia/Kolkata"),
            new MapZone("Tokyo Standard Time", "Asia/Tokyo"),
            new MapZone("AUS Eastern Standard Time", "Australia/Sydney")
        };

        /// <summary>The IANA id of the zone the times are in; none means UTC.</summary>
        public static string SelectedStandardTimeZone { get; set; }

        public static DateTime ConvertToUtc(DateTime time)
        {
            if (time.Kind == DateTimeKind.Utc || string.IsNullOrEmpty(SelectedStandardTimeZone))
            {
                return DateTime.SpecifyKind(time, DateTimeKind.Utc);
            }

            TimeZoneInfo zone = FindZone(SelectedStandardTimeZone);
            return zone == null
                ? DateTime.SpecifyKind(time, DateTimeKind.Utc)
                : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), zone);
        }

        private static TimeZoneInfo FindZone(string id)
        {
            foreach (string candidate in new[] { id, ZoneStandardMaps.FirstOrDefault(z => z.IANATimeZone == id)?.WindowsTimeZone })
            {
                try
                {
                    if (candidate != null)
                    {
                        return TimeZoneInfo.FindSystemTimeZoneById(candidate);
                    }
                }
                catch (TimeZoneNotFoundException)
                {
                }
            }

            return null;
        }
    }

    /// <summary>A WebClient whose requests time out after Timeout milliseconds.</summary>
    public class DownloadWebClient : WebClient
    {
        public DownloadWebClient() : this(100000)
        {
        }

        public DownloadWebClient(int timeout)
        {
            Timeout = timeout;
        }

        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
            }

            return request;
        }
    }
}

namespace Talnelio.Common
{
    public static class EmbeddedResourcesManager
    {
        /// <summary>A bitmap embedded in the assembly of the anchor type, by its manifest name or the end of it.</summary>
        public static Image GetBitmap(Type anchorType, string resourceName)
        {
            var assembly = anchorType.Assembly;
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == resourceName) ??
                          assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + resourceName));
            if (name == null)
            {
                throw new ArgumentException($"No embedded resource {resourceName} in {assembly.GetName().Name}");
            }

            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return new Bitmap(Image.FromStream(stream));
            }
        }
    }
}
