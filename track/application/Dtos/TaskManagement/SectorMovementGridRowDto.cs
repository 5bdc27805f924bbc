/*
 * Row of a sector's movement grid. Type 1 rows describe an employee or machine movement with
 * start, end and duration as text; other rows describe a task by name.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class SectorMovementGridRowDto
    {
        public string Id { get; set; }
        public Guid? IdTaskManagement { get; set; }
        public string TaskName { get; set; }
        public string IdEmployees { get; set; }
        public string EmployeeName { get; set; }
        public string IdMachines { get; set; }
        /// <summary>
        /// Holds the machine name; code reading it must use this exact spelling.
        /// </summary>
        public string MachineNam { get; set; }
        /// <summary>
        /// The grid tests read the HH:mm from characters 11 to 15 of this text.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Duration { get; set; }
        public int Type { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool Done { get; set; }
        public string TaskCode { get; set; }
        public string EmployeesThatStarted { get; set; }
        public string EmployeesThatFinished { get; set; }
    }
}
