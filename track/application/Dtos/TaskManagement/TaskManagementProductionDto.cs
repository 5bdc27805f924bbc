/*
 * A production entry: its id, the employee, and when it started.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementProductionDto
    {
        public Guid IdTaskManagementProduction { get; set; }
        public Guid IdEmployees { get; set; }
        public DateTime StartDate { get; set; }
    }
}
