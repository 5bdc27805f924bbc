/*
 * A clocking time and the name of the task it was made on.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementWorkCodeMovementGridRowDto
    {
        public DateTime Date { get; set; }
        public string TaskName { get; set; }
    }
}
