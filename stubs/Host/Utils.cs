// Stands in for the host program's Utils (Talnelio.Common.Utils): XML, password encryption and site cookie-cache helpers.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Talnelio.Common
{
    public static class Utils
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Talnelio.Common.Utils");

        public static string SerializeToXml(object obj)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj, namespaces);
                return writer.ToString();
            }
        }

        public static object DeserializeFromXml(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static string EncryptString(string plain)
        {
            if (plain == null)
            {
                return null;
            }

            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string DecryptString(string cipher)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return cipher;
            }

            byte[] data = Convert.FromBase64String(cipher);
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes(Environment.UserName + "@" + Environment.MachineName, Salt, 1000))
            {
                aes.Key = key.GetBytes(32);
            }

            return aes;
        }

        /// <summary>The cookie-cache file of a site: one file per scheme, host and port, in the user's local data folder.</summary>
        public static string GetTalnelioSiteCookie(string siteUrl)
        {
            var uri = new Uri(siteUrl);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "Talnelio", "Cookies");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, $"{uri.Scheme}_{uri.Host}_{uri.Port}.cookies");
        }

        /// <summary>The root site URL (scheme, host and port) of a URL.</summary>
        public static string GetSiteUrl(string siteUrl) => new Uri(siteUrl).GetLeftPart(UriPartial.Authority) + "/";
    }
}
