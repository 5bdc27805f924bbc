/*
 * One row of the sector dashboard, whose Type decides which fields are filled. In the tests, type
 * 0 and 1 rows carry an employee or machine name, an end and an HH:mm:ss Duration, and type 2 rows
 * carry SectorName and TotalMovs. Ids, dates and duration are strings and arrive already
 * formatted.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class SectorDashboardMovementRowDto
    {
        public string Id { get; set; }
        public Guid? IdTaskManagement { get; set; }
        public string TaskName { get; set; }
        public Guid IdSectors { get; set; }
        public string SectorName { get; set; }
        public string IdMachines { get; set; }
        public string MachineName { get; set; }
        public string IdEmployees { get; set; }
        public string EmployeeName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Duration { get; set; }
        public bool TaskEnded { get; set; }
        /// <summary>
        /// Type 2 marks a per-sector total row rather than a movement.
        /// </summary>
        public int Type { get; set; }
        public int Number { get; set; }
        public int TotalMovs { get; set; }
        public string EmployeesThatStarted { get; set; }
        public string EmployeesThatFinished { get; set; }
        public string TaskCode { get; set; }
    }
}
