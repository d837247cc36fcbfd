// Stand-in for the maker's application framework (DVDVideoSoft.AppFxApi): the registry key paths
// of its programs and the names of the values kept under them.
namespace DVDVideoSoft.AppFxApi
{
    public static class Programs
    {
        public enum ID
        {
            Manager
        }

        /// <summary>The company key under HKEY_CURRENT_USER.</summary>
        public const string DVS_REG_KEY = @"Software\DVS";

        /// <summary>A program's own key, under the company key.</summary>
        public static string GetRegKey(ID id)
        {
            return DVS_REG_KEY + @"\" + id;
        }
    }

    /// <summary>Registry value names, used through ToString().</summary>
    public static class Defs
    {
        public enum PN
        {
            CurrentCulture,
            ProxyUserName,
            ProxyPassword,
            ProxyAddress,
            ProxyPort,
            SystemProxyUserName,
            SystemProxyPassword,
            SystemProxyAddress,
            SystemProxyPort,
            RecentlyActivated
        }

        public enum CommonPN
        {
            UseProxy
        }
    }
}
