/*
 * Absence records of the Absences table. Only justified ones count in DynamicExportEngine sums
 * unless unjustified ones are included.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("Absences")]
    public class AbsenceDto : RecordedDayDto
    {
        public bool Justified { get; set; }
    }
}
