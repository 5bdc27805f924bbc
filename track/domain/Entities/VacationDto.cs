/*
 * Vacation records of the Vacations table, which BuildVacationRows can sum per year.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("Vacations")]
    public class VacationDto : RecordedDayDto
    {
    }
}
