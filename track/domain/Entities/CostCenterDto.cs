/*
 * A cost center row of the CostCenter table, referenced by TaskManagementDto.IdCostCenter.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace track.domain.Entities
{
    [Table("CostCenter")]
    public class CostCenterDto
    {
        public Guid IdCostCenter { get; set; }
        public string Code { get; set; }
    }
}
