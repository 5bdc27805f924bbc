/*
 * Holds the minutes one employee spent on one task, with the task code and name and the employee's
 * identifiers, as returned by GetTaskEmployeesHours.
 */
using System;

namespace track.application.Models
{
    public class EticadataTaskEmployeeHoursModel
    {
        public Guid IdTaskManagement { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public string EmployeeName { get; set; }
        public string RhEmployeeNumber { get; set; }
        public Guid IdEmployees { get; set; }
        public decimal Minutes { get; set; }
    }
}
