/*
 * State of one sector of a task: whether it is available or done, the minutes and cost spent
 * there, and the first start and last end, which stay null while nothing has been recorded in it.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementSectorStatusRowDto
    {
        public Guid IdTaskManagementSectors { get; set; }
        public Guid IdTaskManagement { get; set; }
        public Guid IdSectors { get; set; }
        public string TaskCode { get; set; }
        public string TaskName { get; set; }
        public string SectorName { get; set; }
        public int SectorNumber { get; set; }
        public bool IsAvailable { get; set; }
        public bool Done { get; set; }
        public int TotalMinutes { get; set; }
        public string Total { get; set; }
        public decimal Cost { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
