/*
 * Turns absence, vacation and extra-hours records into export rows through one generic BuildRows.
 * Each public method calls it with its record type, a predicate for what counts in sums, and
 * grouping switches. Records are kept only for employees found in both the id list and
 * employeesById, inside the date range, ordered by date. Without grouping, each record becomes a
 * row with its minutes as a TimeSpan. With grouping, the records that count are summed per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using track.application.Dtos.Aggregates;
using track.application.Interfaces;
using track.application.ReportViewModel;
using track.domain.Constants;
using track.domain.Entities;

namespace track.application.Reporting
{
    /// <summary>
    /// Rows of the recorded absences, vacation days and extra hours of the given employees from
    /// the start to the whole end day: one per record, or summed per employee and code (and year).
    /// </summary>
    public class DynamicExportEngine
    {
        private readonly ILogicContext _logic;

        public DynamicExportEngine(ILogicContext logic)
        {
            _logic = logic;
        }

        /// <summary>An unjustified absence counts in a sum only with includeUnjustifiedInTotals.</summary>
        public List<DynamicExportReportViewModel> BuildAbsenceRows(List<Guid> idEmployeesList, Dictionary<Guid, EmployeeAggregateDto> employeesById, DateTime startDate, DateTime endDateInclusive, bool includeUnjustifiedInTotals, bool groupByEmployee)
        {
            return BuildRows<AbsenceDto>(idEmployeesList, employeesById, startDate, endDateInclusive, a => includeUnjustifiedInTotals || a.Justified, groupByEmployee, false);
        }

        public List<DynamicExportReportViewModel> BuildVacationRows(List<Guid> idEmployeesList, Dictionary<Guid, EmployeeAggregateDto> employeesById, DateTime startDate, DateTime endDateInclusive, bool groupByYear, bool groupByEmployee)
        {
            // Every vacation counts in sums, and only this method can pass groupByYear as true.
            return BuildRows<VacationDto>(idEmployeesList, employeesById, startDate, endDateInclusive, v => true, groupByEmployee, groupByYear);
        }

        public List<DynamicExportReportViewModel> BuildExtraHoursRows(List<Guid> idEmployeesList, Dictionary<Guid, EmployeeAggregateDto> employeesById, DateTime startDate, DateTime endDateInclusive, bool groupByEmployee)
        {
            return BuildRows<ExtraHoursDto>(idEmployeesList, employeesById, startDate, endDateInclusive, e => true, groupByEmployee, false);
        }

        private List<DynamicExportReportViewModel> BuildRows<T>(List<Guid> idEmployeesList, Dictionary<Guid, EmployeeAggregateDto> employeesById, DateTime startDate, DateTime endDateInclusive, Func<T, bool> countsInTotals, bool groupByEmployee, bool groupByYear)
            where T : RecordedDayDto
        {
            // A HashSet keeps each Contains check constant-time while every record is filtered.
            var ids = new HashSet<Guid>(idEmployeesList);
            var endDate = AppConstants.GetEndDay(endDateInclusive);
            // A record must match both the id list and employeesById, which serves here only as a
            // filter. Both ends of the date range are inclusive.
            var records = _logic.CrudService.GetAll<T>()
                .Where(r => ids.Contains(r.IdEmployees) && employeesById.ContainsKey(r.IdEmployees) && r.Date >= startDate && r.Date <= endDate)
                .OrderBy(r => r.Date)
                .ToList();

            // groupByYear alone also switches to sums, so vacation rows with groupByYear true and
            // groupByEmployee false are still grouped. The predicate is not applied in this
            // branch, so unjustified absences always appear as detail rows, and StartDate stays at
            // its default.
            if (!groupByEmployee && !groupByYear)
            {
                return records.Select(r => new DynamicExportReportViewModel
                {
                    IdEmployee = r.IdEmployees,
                    Date = r.Date,
                    Code = r.Code,
                    Quantity = TimeSpan.FromMinutes(r.Minutes)
                }).ToList();
            }

            return records.Where(countsInTotals)
                .GroupBy(r => new { r.IdEmployees, r.Code, Year = groupByYear ? r.Date.Year : 0 })
                .Select(g => new DynamicExportReportViewModel
                {
                    IdEmployee = g.Key.IdEmployees,
                    Date = g.First().Date,
                    StartDate = g.First().Date,
                    Code = g.Key.Code,
                    Quantity = TimeSpan.FromMinutes(g.Sum(r => r.Minutes))
                }).ToList();
        }
    }
}
