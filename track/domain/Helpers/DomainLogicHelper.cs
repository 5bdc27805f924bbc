using System;
using System.Collections.Generic;
using System.Linq;

namespace track.domain.Helpers
{
    public static class DomainLogicHelper
    {
        /// <summary>The ids quoted and comma-separated, for the inside of an IN clause.</summary>
        public static string ListGuidToStringSql(List<Guid> ids)
        {
            return string.Join(",", ids.Select(id => "'" + id + "'"));
        }
    }
}
