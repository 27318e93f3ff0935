// Stands in for Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics: reports go to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var extra = properties == null ? "" : " " + string.Join(", ", properties);
            Console.Error.WriteLine("Crashes.TrackError: " + exception + extra);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    // The app imports this namespace and calls nothing in it.
    public static class Analytics { }
}
