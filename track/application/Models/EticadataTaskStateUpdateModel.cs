/*
 * Pairs a task with a code, the element of GetTaskManagementUpdatedInLastSector.
 */
using track.domain.Entities;

namespace track.application.Models
{
    public class EticadataTaskStateUpdateModel
    {
        public TaskManagementDto Task { get; set; }
        public string CodeEticadata { get; set; }
    }
}
