/*
 * A department row whose Name EmployeeDetails joins onto employees by IdDepartment.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("department")]
    public class DepartmentDto
    {
        public Guid IdDepartment { get; set; }
        public string Name { get; set; }
    }
}
