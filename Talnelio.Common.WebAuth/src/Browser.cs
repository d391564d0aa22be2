/*
 * Holds one browser entry read from the registry: display name, executable path, icon path and
 * file version.
 */
using System;

namespace Talnelio.Common.WebAuth
{
    /// <summary>
    ///     Browser
    /// </summary>
    internal class Browser
    {
        internal string Name { get; set; }

        public string Path { get; set; }

        internal string IconPath { get; set; }

        internal string Version { get; set; }
    }
}
