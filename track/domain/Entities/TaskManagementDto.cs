/*
 * A task row of the TaskManagement table, with code, name and the IdCostCenter that points to a
 * CostCenterDto.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("TaskManagement")]
    public class TaskManagementDto
    {
        public Guid IdTaskManagement { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid IdCostCenter { get; set; }
    }
}
