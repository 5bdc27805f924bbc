/*
 * Builds a per-employee export of cost-center hours, absences, vacations and overtime for a date
 * period, then turns it into preview rows, UTF-8 JSON bytes or a timestamped file name. Build
 * cleans the requested ids and looks up employee aggregates. It asks DynamicExportEngine for
 * absence, vacation and extra-hours rows and a task management report for cost-center hours, then
 * maps everything into DTOs ordered by employee number. BuildPreviewRows flattens a Build result
 * back into sectioned rows, matching DTOs to employees by the text ResolveEmployeeId produces, so
 * both sides must resolve ids the same way. Dates are written as invariant yyyy-MM-dd text and
 * hours as decimals rounded to two places, midpoints away from zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using track.application.ReportViewModel;
using track.application.Interfaces;
using track.application.Dtos.Aggregates;
using track.application.Reporting;
using track.domain.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using track.infrastructure.logging;

namespace track.application.Logic.ImportExport
{
    public static class PrirerelExport
    {
        /// <summary>
        /// Shared, read-only serializer settings: key names come from the JsonProperty attributes
        /// on the DTOs, output is indented, and null properties are written rather than dropped.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver(),
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Include
        };

        /// <summary>
        /// Every section is on by default. A section switched off still appears in each employee
        /// DTO, as an empty list, because Build maps it from empty row lists.
        /// </summary>
        public sealed class PrirerelExportOptions
        {
            public bool IncludeAbsences { get; set; } = true;
            public bool IncludeVacations { get; set; } = true;
            public bool IncludeOvertime { get; set; } = true;
            public bool IncludeCostCenterHours { get; set; } = true;
        }

        /// <summary>
        /// Both period dates are date-only values. SerializeToJsonUtf8 writes only Employees, so in
        /// the JSON the period appears solely as text on each employee.
        /// </summary>
        public sealed class PrirerelExportResult
        {
            public DateTime PeriodStartDate { get; init; }
            public DateTime PeriodEndDate { get; init; }
            public IReadOnlyList<PrirerelEmployeeExportDto> Employees { get; init; }
                = Array.Empty<PrirerelEmployeeExportDto>();
        }

        public sealed class PrirerelEmployeeExportDto
        {
            [JsonProperty("employeeId")]
            public string EmployeeId { get; set; } = string.Empty;

            [JsonProperty("periodStartDate")]
            public string PeriodStartDate { get; set; } = string.Empty;

            [JsonProperty("periodEndDate")]
            public string PeriodEndDate { get; set; } = string.Empty;

            [JsonProperty("costCenterHours")]
            public List<PrirerelCostCenterHoursDto> CostCenterHours { get; set; }
                = new List<PrirerelCostCenterHoursDto>();

            [JsonProperty("absences")]
            public List<PrirerelAbsenceDto> Absences { get; set; }
                = new List<PrirerelAbsenceDto>();

            [JsonProperty("vacations")]
            public List<PrirerelVacationDto> Vacations { get; set; }
                = new List<PrirerelVacationDto>();

            [JsonProperty("overtime")]
            public List<PrirerelOvertimeDto> Overtime { get; set; }
                = new List<PrirerelOvertimeDto>();
        }

        /// <summary>
        /// One entry per cost center code for an employee, holding hours summed over the whole
        /// period.
        /// </summary>
        public sealed class PrirerelCostCenterHoursDto
        {
            [JsonProperty("hoursQuantity")]
            public decimal HoursQuantity { get; set; }

            [JsonProperty("costCenter")]
            public string CostCenter { get; set; } = string.Empty;
        }

        public sealed class PrirerelAbsenceDto
        {
            [JsonProperty("hoursQuantity")]
            public decimal HoursQuantity { get; set; }

            [JsonProperty("date")]
            public string Date { get; set; } = string.Empty;

            [JsonProperty("absenceCode")]
            public string AbsenceCode { get; set; } = string.Empty;
        }

        public sealed class PrirerelVacationDto
        {
            [JsonProperty("hoursQuantity")]
            public decimal HoursQuantity { get; set; }

            [JsonProperty("date")]
            public string Date { get; set; } = string.Empty;

            [JsonProperty("vacationCode")]
            public string VacationCode { get; set; } = string.Empty;
        }

        public sealed class PrirerelOvertimeDto
        {
            [JsonProperty("hoursQuantity")]
            public decimal HoursQuantity { get; set; }

            [JsonProperty("date")]
            public string Date { get; set; } = string.Empty;

            [JsonProperty("overtimeCode")]
            public string OvertimeCode { get; set; } = string.Empty;
        }

        /// <summary>
        /// Section labels for preview rows. The preview sort compares them as strings ignoring
        /// case, giving the order Absences, Cost Center, Extra Hours, Vacations.
        /// </summary>
        private const string SectionAbsences = "Absences";
        private const string SectionVacations = "Vacations";
        private const string SectionOvertime = "Extra Hours";
        private const string SectionCostCenter = "Cost Center";

        /// <summary>
        /// Each enabled section is gathered once for all ids, then split per employee. The engine
        /// and report receive endDateInclusive as passed, while the result keeps only its date
        /// part.
        /// </summary>
        public static PrirerelExportResult Build(
            ILogicContext logic,
            IReadOnlyList<Guid> employeeIds,
            DateTime startDate,
            DateTime endDateInclusive,
            PrirerelExportOptions options)
        {
            // A null options object means all four sections are included.
            if (options == null) options = new PrirerelExportOptions();

            // A null list becomes empty, Guid.Empty entries are dropped and duplicates removed,
            // keeping the first-occurrence order.
            var ids = (employeeIds ?? new List<Guid>()).Where(id => id != Guid.Empty).Distinct().ToList();
            var periodStart = startDate.Date;
            var periodEnd = endDateInclusive.Date;

            // With no usable ids the result is returned without touching the logic context at all.
            if (ids.Count == 0)
            {
                return new PrirerelExportResult
                {
                    PeriodStartDate = periodStart,
                    PeriodEndDate = periodEnd,
                    Employees = Array.Empty<PrirerelEmployeeExportDto>()
                };
            }

            var idsSet = new HashSet<Guid>(ids);
            // A null employee list is treated as empty. Duplicate aggregates for one id keep the
            // first, and requested ids with no aggregate are simply absent from this dictionary.
            var employeesById = (logic.EmployeeDetails.EmployeeList ?? Enumerable.Empty<EmployeeAggregateDto>())
                .Where(x => idsSet.Contains(x.IdEmployees))
                .GroupBy(x => x.IdEmployees)
                .ToDictionary(g => g.Key, g => g.First());

            var engine = new DynamicExportEngine(logic);

            var absenceRows = new List<DynamicExportReportViewModel>();
            var vacationRows = new List<DynamicExportReportViewModel>();
            var overtimeRows = new List<DynamicExportReportViewModel>();

            // Sections that are switched off keep their empty lists, so the per-employee filters
            // below find nothing for them.
            if (options.IncludeAbsences)
                absenceRows = engine.BuildAbsenceRows(
                    ids, employeesById, periodStart, endDateInclusive,
                    includeUnjustifiedInTotals: false,
                    groupByEmployee: false);

            if (options.IncludeVacations)
                vacationRows = engine.BuildVacationRows(ids, employeesById, periodStart, endDateInclusive, groupByYear: false, groupByEmployee: false);

            if (options.IncludeOvertime)
                overtimeRows = engine.BuildExtraHoursRows(ids, employeesById, periodStart, endDateInclusive, groupByEmployee: false);

            var costCenterHoursByEmployee = new Dictionary<Guid, Dictionary<string, decimal>>();
            // Cost-center hours come from a separate report path rather than the export engine;
            // see BuildCostCenterHoursByEmployee.
            if (options.IncludeCostCenterHours)
                costCenterHoursByEmployee = BuildCostCenterHoursByEmployee(logic, ids, periodStart, endDateInclusive);

            var results = new List<PrirerelEmployeeExportDto>();
            var periodStartText = FormatDate(periodStart);
            var periodEndText = FormatDate(periodEnd);

            // Orders by employee number, with unknown ids given int.MaxValue. OrderBy is stable,
            // so employees sharing a number keep their order from the cleaned id list.
            foreach (var employeeId in ids.OrderBy(id =>
                     {
                         return employeesById.TryGetValue(id, out var dto) ? dto.Number : int.MaxValue;
                     }))
            {
                // Ids without an aggregate produce no DTO, even if the engine returned rows for
                // them.
                if (!employeesById.TryGetValue(employeeId, out var employee)) continue;

                var dto = new PrirerelEmployeeExportDto
                {
                    EmployeeId = ResolveEmployeeId(employee),
                    PeriodStartDate = periodStartText,
                    PeriodEndDate = periodEndText,
                    CostCenterHours = BuildCostCenterHoursList(costCenterHoursByEmployee, employeeId),
                    Absences = MapAbsenceRows(absenceRows.Where(r => r.IdEmployee == employeeId)),
                    Vacations = MapVacationRows(vacationRows.Where(r => r.IdEmployee == employeeId)),
                    Overtime = MapOvertimeRows(overtimeRows.Where(r => r.IdEmployee == employeeId))
                };

                results.Add(dto);
            }

            return new PrirerelExportResult
            {
                PeriodStartDate = periodStart,
                PeriodEndDate = periodEnd,
                Employees = results
            };
        }

        /// <summary>
        /// Requires result to come from Build, because DTOs are matched by the resolved id text
        /// compared ignoring case. Employees missing from employeesById, or whose text matches no
        /// DTO, yield no rows.
        /// </summary>
        public static List<PrirerelExportPreviewRowViewModel> BuildPreviewRows(
            PrirerelExportResult result,
            IReadOnlyList<Guid> employeeIdsOrdered,
            IReadOnlyDictionary<Guid, EmployeeAggregateDto> employeesById)
        {
            var rows = new List<PrirerelExportPreviewRowViewModel>();
            if (result?.Employees == null || result.Employees.Count == 0) return rows;

            var dtoByEmployeeId = new Dictionary<string, PrirerelEmployeeExportDto>(StringComparer.OrdinalIgnoreCase);
            // If two DTOs share an id text, the later one wins, and every employee resolving to
            // that text gets that DTO's rows.
            foreach (var dto in result.Employees)
                dtoByEmployeeId[dto.EmployeeId] = dto;

            foreach (var employeeId in employeeIdsOrdered)
            {
                if (!employeesById.TryGetValue(employeeId, out var employee)) continue;

                var employeeIdText = ResolveEmployeeId(employee);

                if (!dtoByEmployeeId.TryGetValue(employeeIdText, out var dto)) continue;

                foreach (var costCenterHours in dto.CostCenterHours)
                {
                    // Cost-center hours carry no date of their own, so these rows are dated at the
                    // period start.
                    rows.Add(CreatePreviewRow(employee, SectionCostCenter, result.PeriodStartDate,
                        costCenterHours.CostCenter, costCenterHours.HoursQuantity));
                }

                foreach (var absence in dto.Absences)
                {
                    // A stored date that does not parse as yyyy-MM-dd falls back to the period
                    // start.
                    rows.Add(CreatePreviewRow(employee, SectionAbsences,
                        ParseDateOrDefault(absence.Date, result.PeriodStartDate),
                        absence.AbsenceCode, absence.HoursQuantity));
                }

                foreach (var vacation in dto.Vacations)
                {
                    rows.Add(CreatePreviewRow(employee, SectionVacations,
                        ParseDateOrDefault(vacation.Date, result.PeriodStartDate),
                        vacation.VacationCode, vacation.HoursQuantity));
                }

                foreach (var overtime in dto.Overtime)
                {
                    rows.Add(CreatePreviewRow(employee, SectionOvertime,
                        ParseDateOrDefault(overtime.Date, result.PeriodStartDate),
                        overtime.OvertimeCode, overtime.HoursQuantity));
                }
            }

            // The final sort is by number, section, date and code, so employeeIdsOrdered only
            // decides order among employees that share a number.
            return rows
                .OrderBy(r => r.Number)
                .ThenBy(r => r.Section, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.Date)
                .ThenBy(r => r.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Null name, department and code become empty strings, and the date is cut to midnight, so
        /// preview rows never carry nulls in those fields.
        /// </summary>
        private static PrirerelExportPreviewRowViewModel CreatePreviewRow(
            EmployeeAggregateDto employee,
            string section,
            DateTime date,
            string code,
            decimal hoursQuantity)
        {
            return new PrirerelExportPreviewRowViewModel
            {
                IdEmployee = employee.IdEmployees,
                Number = employee.Number,
                Name = employee.Name ?? string.Empty,
                DepartmentName = employee.DepartmentName ?? string.Empty,
                Section = section,
                Date = date.Date,
                Code = code ?? string.Empty,
                HoursQuantity = hoursQuantity
            };
        }

        /// <summary>
        /// Only the employee array is written, so a null result or one with no employees gives the
        /// bytes of an empty JSON array. Encoding.UTF8.GetBytes adds no byte-order mark.
        /// </summary>
        public static byte[] SerializeToJsonUtf8(PrirerelExportResult result)
        {
            var json = JsonConvert.SerializeObject(result?.Employees ?? Array.Empty<PrirerelEmployeeExportDto>(), JsonSettings);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// The moment is used as given, with no time-zone conversion. The digit layout
        /// yyyyMMdd_HHmmss makes names sort chronologically.
        /// </summary>
        public static string GetSuggestedFileName(DateTime exportMoment)
        {
            return $"Prirerel_{exportMoment:yyyyMMdd_HHmmss}.json";
        }

        /// <summary>
        /// Every requested id is seeded with an empty dictionary, so callers always find an entry.
        /// Each report row is resolved from ExtraInfo as a task name, then to the task's cost
        /// center, then to that cost center's code, and its hours are added under that code.
        /// </summary>
        private static Dictionary<Guid, Dictionary<string, decimal>> BuildCostCenterHoursByEmployee(
            ILogicContext logic,
            List<Guid> employeeIds,
            DateTime startDate,
            DateTime endDateInclusive)
        {
            var result = new Dictionary<Guid, Dictionary<string, decimal>>();
            foreach (var employeeId in employeeIds)
                result[employeeId] = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

            var report = new TaskManagementReport(logic);
            var reportData = report.GetEmployeeTaskManagementReport(employeeIds, startDate, endDateInclusive);
            // With no report rows, the seeded empty dictionaries are returned as they are.
            if (reportData?.Rows == null || reportData.Rows.Count == 0) return result;

            var allTasks = logic.CrudService.GetAll<TaskManagementDto>() ?? new List<TaskManagementDto>();
            var allCostCenters = logic.CrudService.GetAll<CostCenterDto>() ?? new List<CostCenterDto>();

            // Tasks are looked up by trimmed name ignoring case. Blank names are dropped, and
            // duplicate names keep the first task.
            var taskByName = allTasks
                .Where(t => !string.IsNullOrWhiteSpace(t.Name))
                .GroupBy(t => t.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            var costCenterById = allCostCenters
                .GroupBy(c => c.IdCostCenter)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var reportRow in reportData.Rows)
            {
                // Rows without a task name are skipped without logging.
                var taskName = (reportRow.ExtraInfo ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(taskName))
                {
                    continue;
                }

                // A name with no matching task is logged at info level and its hours are left out
                // of the totals.
                if (!taskByName.TryGetValue(taskName, out var task))
                {
                    AppLog.Log.Info($"PrirerelExport: task not found for name '{taskName}' (employee {reportRow.IdEmployee}).");
                    continue;
                }

                if (!costCenterById.TryGetValue(task.IdCostCenter, out var costCenter))
                {
                    AppLog.Log.Info($"PrirerelExport: cost center not found for task '{task.Code}' (employee {reportRow.IdEmployee}).");
                    continue;
                }

                var costCenterCode = (costCenter.Code ?? string.Empty).Trim();
                // A cost center with a blank code is skipped without logging.
                if (string.IsNullOrEmpty(costCenterCode))
                {
                    continue;
                }

                // Covers report rows for employees outside the seeded ids by giving them their own
                // entry.
                if (!result.TryGetValue(reportRow.IdEmployee, out var hoursByCostCenter))
                {
                    hoursByCostCenter = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
                    result[reportRow.IdEmployee] = hoursByCostCenter;
                }

                // Each row is rounded before it is added. For example, rows of "00:30" and "01:15"
                // under one code give 0.5 and 1.25, summing to 1.75.
                var timeSpan = ParseEffectiveHours(reportRow.EfectiveHours);
                var hours = RoundHours(timeSpan.TotalHours);

                if (hoursByCostCenter.TryGetValue(costCenterCode, out var current))
                {
                    // The running total goes through double and is rounded again, keeping every
                    // stored value at two decimals.
                    hoursByCostCenter[costCenterCode] = RoundHours((double)(current + hours));
                }
                else
                {
                    hoursByCostCenter[costCenterCode] = hours;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list for unknown or empty entries; otherwise lists cost centers sorted
        /// by code, ignoring case.
        /// </summary>
        private static List<PrirerelCostCenterHoursDto> BuildCostCenterHoursList(
            Dictionary<Guid, Dictionary<string, decimal>> costCenterHoursByEmployee,
            Guid employeeId)
        {
            if (!costCenterHoursByEmployee.TryGetValue(employeeId, out var hoursByCostCenter) || hoursByCostCenter.Count == 0)
            {
                return new List<PrirerelCostCenterHoursDto>();
            }

            return hoursByCostCenter
                .OrderBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
                .Select(kv => new PrirerelCostCenterHoursDto
                {
                    CostCenter = kv.Key,
                    HoursQuantity = kv.Value
                })
                .ToList();
        }

        /// <summary>
        /// Absences are sorted by date, then code ignoring case. A missing quantity becomes 0
        /// hours.
        /// </summary>
        private static List<PrirerelAbsenceDto> MapAbsenceRows(IEnumerable<DynamicExportReportViewModel> rows)
        {
            return rows
                .OrderBy(r => r.Date)
                .ThenBy(r => r.Code, StringComparer.OrdinalIgnoreCase)
                .Select(r => new PrirerelAbsenceDto
                {
                    Date = FormatDate(r.Date),
                    AbsenceCode = r.Code ?? string.Empty,
                    HoursQuantity = RoundHoursFromQuantity(r.Quantity)
                })
                .ToList();
        }

        /// <summary>
        /// Vacation rows use StartDate when it is set, otherwise Date, both for sorting and for the
        /// written date.
        /// </summary>
        private static List<PrirerelVacationDto> MapVacationRows(IEnumerable<DynamicExportReportViewModel> rows)
        {
            return rows
                .OrderBy(r => r.StartDate != DateTime.MinValue ? r.StartDate : r.Date)
                .ThenBy(r => r.Code, StringComparer.OrdinalIgnoreCase)
                .Select(r => new PrirerelVacationDto
                {
                    Date = FormatDate(r.StartDate != DateTime.MinValue ? r.StartDate : r.Date),
                    VacationCode = r.Code ?? string.Empty,
                    HoursQuantity = RoundHoursFromQuantity(r.Quantity)
                })
                .ToList();
        }

        /// <summary>
        /// Overtime rows follow the same mapping as absences: sorted by date then code, with a
        /// missing quantity counted as 0.
        /// </summary>
        private static List<PrirerelOvertimeDto> MapOvertimeRows(IEnumerable<DynamicExportReportViewModel> rows)
        {
            return rows
                .OrderBy(r => r.Date)
                .ThenBy(r => r.Code, StringComparer.OrdinalIgnoreCase)
                .Select(r => new PrirerelOvertimeDto
                {
                    Date = FormatDate(r.Date),
                    OvertimeCode = r.Code ?? string.Empty,
                    HoursQuantity = RoundHoursFromQuantity(r.Quantity)
                })
                .ToList();
        }

        /// <summary>
        /// The aggregate's RhEmployeeNumber is tried first, and the nested Employee's only when the
        /// first is null. An empty but non-null first value skips the nested one. A result that is
        /// blank after trimming falls back to the number, for example 42 becomes "42".
        /// </summary>
        private static string ResolveEmployeeId(EmployeeAggregateDto employee)
        {
            var value = (employee.RhEmployeeNumber ?? employee.Employee?.RhEmployeeNumber ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(value)) return value;
            return employee.Number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing quantity counts as zero hours rather than failing.
        /// </summary>
        private static decimal RoundHoursFromQuantity(TimeSpan? quantity)
        {
            if (!quantity.HasValue) return 0m;
            return RoundHours(quantity.Value.TotalHours);
        }

        /// <summary>
        /// Converts to decimal first, then rounds to two places with midpoints away from zero. For
        /// example, 7.5 minutes is 0.125 hours and becomes 0.13, and 20 minutes becomes 0.33.
        /// </summary>
        private static decimal RoundHours(double hours)
        {
            return Math.Round((decimal)hours, 2, MidpointRounding.AwayFromZero);
        }

        private static string FormatDate(DateTime date)
        {
            return date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the exact yyyy-MM-dd form is accepted; anything else, including null, returns the
        /// fallback at midnight.
        /// </summary>
        private static DateTime ParseDateOrDefault(string value, DateTime fallback)
        {
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                return dt.Date;
            return fallback.Date;
        }

        /// <summary>
        /// Report values are tried first in the hours:minutes form, then with general TimeSpan
        /// parsing, so "1.02:00" reads as 26 hours. Blank or unparseable text silently counts as
        /// zero hours.
        /// </summary>
        private static TimeSpan ParseEffectiveHours(string effectiveHours)
        {
            if (string.IsNullOrWhiteSpace(effectiveHours)) return TimeSpan.Zero;

            if (TimeSpan.TryParseExact(effectiveHours.Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out var exact))
                return exact;

            if (TimeSpan.TryParse(effectiveHours.Trim(), CultureInfo.InvariantCulture, out var fallback))
                return fallback;

            return TimeSpan.Zero;
        }
    }
}
