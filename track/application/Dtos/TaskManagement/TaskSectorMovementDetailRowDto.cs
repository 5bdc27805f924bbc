/*
 * Detailed movement of a task in a sector for reports. It holds the task, sector, and machine or
 * employee names, the start and a nullable end, and Duration as HH:mm:ss text. It also records
 * whether the task ended, who started and finished the movement by name, its approval, and the
 * task code.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskSectorMovementDetailRowDto
    {
        public Guid IdTaskManagementEmployeesOrMachinesMovements { get; set; }
        public Guid IdTaskManagement { get; set; }
        public string TaskName { get; set; }
        public Guid IdSectors { get; set; }
        public string SectorName { get; set; }
        public Guid? IdMachines { get; set; }
        public string MachineName { get; set; }
        public Guid? IdEmployees { get; set; }
        public string EmployeeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Duration { get; set; }
        public bool TaskEnded { get; set; }
        public string EmployeesThatStarted { get; set; }
        public string EmployeesThatFinished { get; set; }
        public bool Approved { get; set; }
        public string TaskCode { get; set; }
    }
}
