/*
 * Employee row with number, name, department and RH number, carrying the full EmployeeDto
 * alongside for callers that need more fields.
 */
using System;
using track.domain.Entities;

namespace track.application.Dtos.Aggregates
{
    public class EmployeeAggregateDto
    {
        public Guid IdEmployees { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string DepartmentName { get; set; }
        public string RhEmployeeNumber { get; set; }
        public EmployeeDto Employee { get; set; }
    }
}
