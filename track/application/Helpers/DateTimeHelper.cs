using System;
using System.Globalization;

namespace track.application.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>Year, month, day first: the order that the scripts set with SET DATEFORMAT ymd.</summary>
        public static string DateTimeToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
