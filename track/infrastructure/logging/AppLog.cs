using log4net;

namespace track.infrastructure.logging
{
    /// <summary>The library's log4net logger; the calling program configures where it writes.</summary>
    public static class AppLog
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(AppLog));
    }
}
