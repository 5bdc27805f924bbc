/*
 * An employee's clocking, with its time, work code, task name and approval flag, plus optional
 * device and user ids.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementMovementRawDto
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string WorkCode { get; set; }
        public Guid IdMoviments { get; set; }
        public Guid IdEmployees { get; set; }
        public string Task { get; set; }
        public bool Approved { get; set; }
        public Guid? Device { get; set; }
        public Guid? IdUser { get; set; }
    }
}
