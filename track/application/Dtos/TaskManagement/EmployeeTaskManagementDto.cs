/*
 * One employee-to-task assignment, with its own id plus the employee and task ids.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class EmployeeTaskManagementDto
    {
        public Guid IdEmployeesTaskManagement { get; set; }
        public Guid IdEmployees { get; set; }
        public Guid IdTaskManagement { get; set; }
    }
}
