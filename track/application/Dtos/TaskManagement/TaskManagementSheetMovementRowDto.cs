/*
 * One movement line of a task sheet: the task's codes, name and observations, the sector, and the
 * employee number and names. Day is preformatted text. It also holds the start and end and the
 * hour columns as nullable DateTime durations. The movement's own observations, approval flag and
 * id complete the row.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementSheetMovementRowDto
    {
        public string Code { get; set; }
        public string CodeAuxiliar { get; set; }
        public string Name { get; set; }
        public string TaskObservations { get; set; }
        public string Sector { get; set; }
        public int Number { get; set; }
        public string EmployeeName { get; set; }
        public string Employee { get; set; }
        public string Day { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? ExtraHours { get; set; }
        public DateTime? BreakHours { get; set; }
        public DateTime? DriveHours { get; set; }
        public string Observations { get; set; }
        public DateTime? NormalHours { get; set; }
        public bool Approved { get; set; }
        public Guid IdTaskManagementEmployeesOrMachinesMovements { get; set; }
    }
}
