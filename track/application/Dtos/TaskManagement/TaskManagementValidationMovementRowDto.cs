/*
 * Movement as shown on the validation sheet. It holds the stored DateTime values alongside their
 * HH:mm text in the Time properties. In the tests, a movement from 10:00 to 12:30 with no stored
 * normal hours shows NormalHoursTime 02:30. HighlightAsLowNormalHours is a flag for rows the sheet
 * marks out.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementValidationMovementRowDto
    {
        public Guid IdTaskManagementEmployeesOrMachinesMovements { get; set; }
        public Guid IdTaskManagement { get; set; }
        public Guid IdEmployees { get; set; }
        public Guid IdSectors { get; set; }
        public int Number { get; set; }
        public string EmployeeName { get; set; }
        public string Employee { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ExtraHours { get; set; }
        public DateTime BreakHours { get; set; }
        public DateTime DriveHours { get; set; }
        public string Observations { get; set; }
        public bool Approved { get; set; }
        public DateTime NormalHours { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string NormalHoursTime { get; set; }
        public string ExtraHoursTime { get; set; }
        public string BreakHoursTime { get; set; }
        public string DriveHoursTime { get; set; }
        public bool HighlightAsLowNormalHours { get; set; }
    }
}
