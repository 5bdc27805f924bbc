/*
 * Minutes and cost spent on a task in a sector, optionally broken down by employee or machine.
 * TotalMinutes is whole minutes, for example 210 for T01 in Cutting.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class SectorTimeSummaryRowDto
    {
        public string TaskCode { get; set; }
        public string Task { get; set; }
        public string Sector { get; set; }
        public int SectorNumber { get; set; }
        public int EmployeeNumber { get; set; }
        public string Employee { get; set; }
        public string Machine { get; set; }
        public string MachineCode { get; set; }
        public bool Done { get; set; }
        public int TotalMinutes { get; set; }
        public string Total { get; set; }
        public decimal Cost { get; set; }
        public int NumberOfTasks { get; set; }
        public Guid IdSectors { get; set; }
    }
}
