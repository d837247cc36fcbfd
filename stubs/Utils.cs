// Stand-in for the maker's utility library (DVDVideoSoft.Utils): registry access, the machine's
// disk serial number, supported cultures, the company's folders, its web addresses and the
// browser. The addresses are reserved example addresses.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace DVDVideoSoft.Utils
{
    /// <summary>
    /// Reads and writes values under HKEY_CURRENT_USER (HKEY_LOCAL_MACHINE when localMachine is
    /// true). A missing key or value reads as the default.
    /// </summary>
    public static class Regedit
    {
        public static string ReadString(bool localMachine, string key, string name, string defaultValue)
        {
            return Read(localMachine, key, name, defaultValue);
        }

        public static int ReadInt(bool localMachine, string key, string name, int defaultValue)
        {
            return Read(localMachine, key, name, defaultValue);
        }

        public static void WriteValue(bool localMachine, string key, string name, object value)
        {
            using (RegistryKey regKey = Root(localMachine).CreateSubKey(key))
            {
                regKey.SetValue(name, value);
            }
        }

        private static T Read<T>(bool localMachine, string key, string name, T defaultValue)
        {
            using (RegistryKey regKey = Root(localMachine).OpenSubKey(key))
            {
                // A value of another kind throws InvalidCastException.
                return regKey == null ? defaultValue : (T)regKey.GetValue(name, defaultValue);
            }
        }

        private static RegistryKey Root(bool localMachine)
        {
            return localMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }

    public static class SysUtils
    {
        /// <summary>
        /// Stands in for the serial number of the disk that holds the path: a hash of the machine's
        /// name and the path, the same on one machine from run to run.
        /// </summary>
        public static ulong GetDiskSerialNumber(string path)
        {
            ulong hash = 14695981039346656037;
            foreach (char c in Environment.MachineName + path)
            {
                hash = (hash ^ c) * 1099511628211;
            }
            return hash;
        }
    }

    public static class LocaleUtils
    {
        private static readonly string[] SupportedCultures =
        {
            "en-US", "de-DE", "fr-FR", "es-ES", "it-IT", "pt-BR", "ru-RU", "ja-JP", "zh-CN"
        };

        public static bool IsSupportedCulture(string cultureName)
        {
            return Array.IndexOf(SupportedCultures, cultureName) >= 0;
        }

        /// <summary>
        /// Fills the template: {0} is the current UI culture's name, {1} the flag, {2} the number.
        /// </summary>
        public static string FormatDvsStringWithCultureName(string template, bool flag, int number)
        {
            return String.Format(template, Thread.CurrentThread.CurrentUICulture.Name, flag, number);
        }
    }

    public static class FileUtils
    {
        public enum DvsFolderType
        {
            AppData
        }

        /// <summary>The company's folder under the user's application-data folder.</summary>
        public static string GetDvsPath(DvsFolderType folderType)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DVS");
        }
    }

    public static class NetUtils
    {
        public enum ProxyConfiguration
        {
            NoProxy = 0,
            SystemProxy = 1,
            ManualProxy = 2
        }

        private const string StoreUrl = "https://www.example.com/store";

        public static void OpenStoreUrl()
        {
            OpenUrl(StoreUrl);
        }

        /// <summary>
        /// Opens the address in the browser through xdg-open: Mono's shell execution finds no
        /// handler for an address, so Process.Start(url) alone fails there.
        /// </summary>
        public static void OpenUrl(string url)
        {
            Process.Start("xdg-open", "\"" + url + "\"");
        }
    }

    public static class DvsUrls
    {
        public const string CompanyWwwRoot = "https://www.example.com";
        public const string CompanyRedirectUrlTemplate = "https://www.example.com/redirect?lang={0}&page={2}";
    }
}
