/*
 * An employee row of the Employees table. IdDepartment is nullable, and without it EmployeeDetails
 * gives the employee no department name.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("Employees")]
    public class EmployeeDto
    {
        public Guid IdEmployees { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string RhEmployeeNumber { get; set; }
        public Guid? IdDepartment { get; set; }
    }
}
