/*
 * Saves a whole CookieContainer to a file with BinaryFormatter and reads it back, so sign-in
 * cookies outlive the process. Reading goes through CookieTypesBinder, which throws on any type
 * outside a small allowed set. Both directions swallow serialization errors. A failed write leaves
 * the file created but possibly empty. A failed read, including a missing file or a rejected type,
 * yields a new empty container, which callers treat as having no cookies.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Talnelio.Common.WebAuth
{
    internal static class CookieContainerHelpers
    {
        /// <summary>
        /// File.Create sits outside the try, so a bad path or a locked file still throws to the
        /// caller; only Serialize errors are ignored.
        /// </summary>
        internal static void WriteCookiesToDisk(string file, CookieContainer cookieJar)
        {
            using (Stream stream = File.Create(file))
            {
                try
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, cookieJar);
                }
                catch
                {
                }
            }
        }

        internal static CookieContainer ReadCookiesFromDisk(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    using (Stream stream = File.Open(file, FileMode.Open))
                    {
                        var formatter = new BinaryFormatter { Binder = new CookieTypesBinder() };
                        // A failed cast or a binder rejection ends in the catch below, the same as
                        // a missing file.
                        return (CookieContainer) formatter.Deserialize(stream);
                    }
                }
            }
            catch
            {
            }

            return new CookieContainer();
        }

        /// <summary>
        ///     Only lets the types a cookie container is made of be read from the cache file
        /// </summary>
        private sealed class CookieTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type named in the stream. A name that cannot be resolved, or is not
            /// allowed, throws SerializationException, which ReadCookiesFromDisk catches.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException($"Type {typeName} is not allowed in the cookie cache");
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively, so Cookie[] passes, and
                // object[][] passes through object.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) ||
                    type == typeof(Uri) || type == typeof(Version) || type == typeof(object) ||
                    type == typeof(System.Globalization.CompareInfo))
                {
                    return true;
                }

                if (type.Assembly == typeof(CookieContainer).Assembly && type.Namespace == "System.Net")
                {
                    return true;
                }

                // The namespace must match exactly, so System.Collections.Generic types are
                // refused even though they share Hashtable's assembly.
                return type.Assembly == typeof(Hashtable).Assembly && type.Namespace == "System.Collections";
            }
        }
    }
}
