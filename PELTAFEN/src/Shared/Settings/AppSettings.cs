using System;

namespace PELTAFEN.Shared.Settings
{
    // The hosts the code calls, read on each use from the environment; the defaults are the values written in the code.
    public static class AppSettings
    {
        public static string ApiUrl => Get("PELTAFEN_API_URL", "https://mobile-api.example");

        public static string DocDbUrl => Get("PELTAFEN_DOCDB_URL", "https://docdb-account.example:443/");

        public static string FilesUrl => Get("PELTAFEN_FILES_URL", "https://files.tournaments.example");

        /// <summary>
        /// An unset or empty variable falls back to the default. Each property read calls this
        /// method, so a changed variable shows on the next read.
        /// </summary>
        private static string Get(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
