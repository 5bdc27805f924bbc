/*
 * Extra-hours records mapped to the ExtraHours table, adding nothing to RecordedDayDto.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("ExtraHours")]
    public class ExtraHoursDto : RecordedDayDto
    {
    }
}
