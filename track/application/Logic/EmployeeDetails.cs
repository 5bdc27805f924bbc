/*
 * Builds the employee list with department names by loading every department into a lookup keyed
 * by id, then pairing each employee with the name found there.
 */
using System.Collections.Generic;
using System.Linq;
using track.application.Dtos.Aggregates;
using track.domain.Entities;

namespace track.application.Logic
{
    public class EmployeeDetails
    {
        private readonly CrudService _crudService;

        public EmployeeDetails(CrudService crudService)
        {
            _crudService = crudService;
        }

        /// <summary>The employees that are not deleted, each with its department's name.</summary>
        public List<EmployeeAggregateDto> EmployeeList
        {
            get
            {
                // ToDictionary throws if two departments share an IdDepartment. The lookup is
                // rebuilt on every read of the property.
                var departmentNames = _crudService.GetAll<DepartmentDto>().ToDictionary(d => d.IdDepartment, d => d.Name);
                // An employee with no IdDepartment, or one missing from the lookup, gets a null
                // DepartmentName. The full EmployeeDto is kept in Employee.
                return _crudService.GetAll<EmployeeDto>()
                    .Select(e => new EmployeeAggregateDto
                    {
                        IdEmployees = e.IdEmployees,
                        Number = e.Number,
                        Name = e.Name,
                        DepartmentName = e.IdDepartment.HasValue && departmentNames.TryGetValue(e.IdDepartment.Value, out var name) ? name : null,
                        RhEmployeeNumber = e.RhEmployeeNumber,
                        Employee = e
                    })
                    .ToList();
            }
        }
    }
}
