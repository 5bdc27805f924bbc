using System;

namespace track.domain.Entities
{
    /// <summary>A day recorded for an employee under a code, lasting Minutes: an absence, a vacation day or extra hours.</summary>
    public class RecordedDayDto
    {
        public Guid IdEmployees { get; set; }
        public DateTime Date { get; set; }
        public string Code { get; set; }
        public int Minutes { get; set; }
    }
}
