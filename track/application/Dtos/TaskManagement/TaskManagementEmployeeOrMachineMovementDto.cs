/*
 * One employee or machine movement on a task in a sector. EndDate and the finisher stay nullable
 * until the movement is closed. The hour fields are nullable DateTime values whose time of day
 * holds a duration, for example 00:45 for forty-five normal minutes.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementEmployeeOrMachineMovementDto
    {
        public Guid IdTaskManagementEmployeesOrMachinesMovements { get; set; }
        public Guid IdTaskManagement { get; set; }
        public Guid IdSectors { get; set; }
        public Guid? IdEmployees { get; set; }
        public Guid? IdMachines { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Done { get; set; }
        public Guid IdEmployeesThatStarted { get; set; }
        public Guid? IdEmployeesThatFinished { get; set; }
        public bool OnBreak { get; set; }
        public bool Approved { get; set; }
        public DateTime? ExtraHours { get; set; }
        public DateTime? BreakHours { get; set; }
        public DateTime? DriveHours { get; set; }
        public DateTime? NormalHours { get; set; }
        public string Observations { get; set; }
    }
}
